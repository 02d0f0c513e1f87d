/*
 * Enemy-side area attack that damages the player only when the player stands within one row and
 * one column of the attacking enemy. Damage is the enemy's damage stat times the parsed power,
 * truncated to an int. A monster wider or taller than one tile is treated as covering a 2x2 block
 * that starts at its parent tile, and adjacency to any of those four cells counts. In PvP, the
 * sound still plays but the player takes no damage.
 */
using UnityEngine;

public class GBEnemyAreaAttack : GambitCommand 
{
	public float power;
    private Element element;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');
		// Parameters are "power[,element]". An unparsable power is logged and set to zero, so the
		// attack then deals no damage. Without an element, the field keeps its default enum value.
		if (commands.Length > 0 && !float.TryParse(commands[0], out power))
		{
			Debug.LogError("Invalid Param Detected = " + paramJson);
			power = 0;
		}

        if (commands.Length > 1)
        {
            element = MonsterManager.GetElementTypeFromString(commands[1]);
        }
	}

	public override void PlayAction()
	{
		Enemy enemy = GetComponent<Enemy>();

        float damage = enemy.mEnemyData.damage * power;

		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(enemy.monsterID);
		// Example: with the parent tile at (3,3) and the player at (5,4), the single-tile check
		// fails because the row difference is 2. The checks against cells (4,4) and (4,3) succeed,
		// so a large monster still lands the hit.
		if (archetype.mWidth > 1 || archetype.mHeight > 1)
		{
			bool playerFound = false;

			if (Mathf.Abs(Player.GetInstance().GetCurrentTile().row - enemy.parentTile.row) <= 1 &&
				Mathf.Abs(Player.GetInstance().GetCurrentTile().col - enemy.parentTile.col) <= 1)
			{
				playerFound = true;
			}

			if (Mathf.Abs(Player.GetInstance().GetCurrentTile().row - (enemy.parentTile.row + 1)) <= 1 &&
				Mathf.Abs(Player.GetInstance().GetCurrentTile().col - (enemy.parentTile.col + 1)) <= 1)
			{
				playerFound = true;
			}

			if (Mathf.Abs(Player.GetInstance().GetCurrentTile().row - (enemy.parentTile.row)) <= 1 &&
				Mathf.Abs(Player.GetInstance().GetCurrentTile().col - (enemy.parentTile.col + 1)) <= 1)
			{
				playerFound = true;
			}

			if (Mathf.Abs(Player.GetInstance().GetCurrentTile().row - (enemy.parentTile.row + 1)) <= 1 &&
				Mathf.Abs(Player.GetInstance().GetCurrentTile().col - (enemy.parentTile.col)) <= 1)
			{
				playerFound = true;
			}

			if (playerFound)
			{
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("Damage");
				}

				if (!Labyrinth.GetInstance().IsPvp())
				{
					Player.GetInstance().AddHealth(-((int)damage), true, this.element, null, enemy, 0, GetSkillID(), false, false);
				}
			}
		}
		else
		{
			if (Mathf.Abs(Player.GetInstance().GetCurrentTile().row - enemy.parentTile.row) <= 1 &&
					Mathf.Abs(Player.GetInstance().GetCurrentTile().col - enemy.parentTile.col) <= 1)
			{
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("Damage");
				}

				if (!Labyrinth.GetInstance().IsPvp())
				{
					Player.GetInstance().AddHealth(-((int)damage), true, this.element, null, enemy, 0, GetSkillID(), false, false);
				}
			}
		}

		PlayNextCommand();
	}

	public override void Log()
	{
		Debug.Log("PlayGambitAttack :" + power.ToString());
	}
}
