/*
 * Deals damage of a chosen element to the selected enemy, using the attack of the player's last
 * selected monster. That attack is scaled by matchModifier when the element is strong against the
 * enemy's element.
 */
using UnityEngine;

public class GBCustomElementAttackSingle : GambitCommand
{
    public Element element;
    public float matchModifier;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');
        element = MonsterManager.GetElementTypeFromString(p[0]);
        matchModifier = float.Parse(p[1]);
    }

    public override void PlayAction()
    {
        if(AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("Damage");
        }

        // selectedObject must be set; a selection without an Enemy skips the damage but still
        // continues the chain.
        Enemy e = Labyrinth.GetInstance().selectedObject.GetComponent<Enemy>();
        if (e != null)
        {
            Player p = Player.GetInstance();
            int baseAttack = p.monsters[p.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
            int trueAttackAmout = baseAttack;
            if (MonsterManager.ElementStrongAgainst(element, e.mElement))
            {
                // The cast truncates, so attack 101 with modifier 1.5 gives 151, not 152.
                trueAttackAmout = (int)(baseAttack * matchModifier);
            }

            e.AddHealth(-trueAttackAmout, true, element, true, 0, GetSkillID());
        }

        PlayNextCommand();
    }
    
    public override void Log()
    {
      
    }
}
