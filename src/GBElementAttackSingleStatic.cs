/*
 * Deals a fixed amount of elemental damage to the enemy currently selected in the labyrinth.
 * InitParams reads a comma-separated element name and damage value, then scales the damage once by
 * a value fetched from the Lua manager. PlayAction applies that damage and always hands control on
 * through PlayNextCommand.
 */
using UnityEngine;

public class GBElementAttackSingleStatic : GambitCommand
{
    public Element element;
    public int damage;
    public bool bIgnoreDefense;

    public override void InitParams(string paramJson)
    {
        string[] commands = paramJson.Split(',');
        element = MonsterManager.GetElementTypeFromString(commands[0]);
        damage = int.Parse(commands[1]);

        // The scaling happens once, at parse time. For example, a base of 99 with a multiplier of
        // 1.25 gives 123.75, and the cast truncates it to 123.
        damage = (int)(damage*PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));

        if (commands.Length > 2)
        {
            bIgnoreDefense = bool.Parse(commands[2]);
        }
    }

    public override void PlayAction()
    {
        GameObject selectedObject = Labyrinth.GetInstance().selectedObject;

        if (selectedObject == null)
        {
            // With nothing selected, the command is skipped, but the chain still advances.
            PlayNextCommand();
            return;
        }

        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("Damage");
        }

        Enemy enemy = selectedObject.GetComponent<Enemy>();

        if (enemy != null)
            enemy.AddHealth(-damage, true, element, true, 0, GetSkillID(), false, true);

        PlayNextCommand();
    }

    public override void Log()
    {    
    }
}
