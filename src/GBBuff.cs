/*
 * Gambit command that applies a Buff, or a health change, to targets chosen by a SelectTarget mode
 * parsed from the parameter string. BuffTarget stamps the skill id, effect prefab name and this
 * command's type name onto the buff before handing it out. In PvP, targets come from the PvPActor
 * on this object and any listed in targetsWillBeIgnored are skipped; outside PvP they come from
 * the player, this object, the labyrinth selection or the enemies on the board.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GBBuff : GambitCommand
{
    // enums setup affecting which parm section is what
	// type of parameter varies
	public SelectTarget selectTarget;
	
	// prefab name - optional, ignored if not zero length
	public string                    effectPrefab                               = string.Empty;
	
	// List of enemies that will not receive the buff
	protected List<Enemy> targetsWillBeIgnored = new List<Enemy>();
											   
	public override void                     InitParams                                 (string paramJson)
	{
		string[] paramString = paramJson.Split(',');
		// The parameter string must hold at least two comma-separated values: the target mode
		// first, the effect prefab name second.
		SetTargetForString(paramString[0]);
		
		effectPrefab = paramString[1];
	}

	/// <summary>
	/// Matches are exact and case-sensitive; any other string leaves selectTarget unchanged.
	/// </summary>
	public void SetTargetForString(string inTarget)
	{
		if(inTarget.Equals("Player"))
		{
			selectTarget = SelectTarget.Player;
		}
		else if(inTarget.Equals("SelectedActor"))
		{
			selectTarget = SelectTarget.SelectedActor;
		}
		else if(inTarget.Equals("AllEnemies"))
		{
			selectTarget = SelectTarget.AllEnemies;
		}
		else if(inTarget.Equals("Self"))
		{
			selectTarget = SelectTarget.Self;
		}
		else if(inTarget.Equals("RandomEnemy"))
		{
			selectTarget = SelectTarget.RandomEnemy;
		}
	}	
	
	public void                              BuffTarget                                 (Buff inputBuff, int randomRange = 1)
	{
		Buff buff = inputBuff;
		
		// Needs a GambitPlayer on the same object to supply the skill id.
		buff.mSkillID = this.GetComponent<GambitPlayer>().SkillID;
		buff.mEffectPrefabName = effectPrefab;
		buff.buffType = this.GetType().FullName;
		
		// If we are in PvP sort things out here.
		if( Labyrinth.GetInstance().IsPvp())
		{
			// for this to work you must tell the PvPActor not to clear its SkillTargets after use.
			PvPActor pvpActor = this.GetComponent<PvPActor>();
			
			List<Enemy> tmpTargets = pvpActor.GetSkillTargets();
			List<Enemy> randomTargets = new List<Enemy>();
			// RandomEnemy shuffles the indices of the skill targets and takes the first
			// randomRange of them; with 3 targets and randomRange 5, t runs 0 to 4 but only 0 to 2
			// pass the bound check, so all 3 are buffed once.
			if( selectTarget == SelectTarget.RandomEnemy)
			{
				if( tmpTargets.Count >= 1)
				{
					List<int> targetIndices = RandomIndices( tmpTargets.Count);
			
					for( int t = 0; t < randomRange; t++)
					{
						if( t >= 0 && t <= tmpTargets.Count - 1)
						{
							randomTargets.Add( tmpTargets[ targetIndices[ t] ]);
						}
					}
				}
			}
			else if( selectTarget == SelectTarget.Player)
			{
				// Player mode buffs every live actor on this actor's team.
				List<PvPActor> myTeam = pvpActor.myTeam.GetLivePvPActors();
				
				foreach( PvPActor p in myTeam)
				{
					randomTargets.Add( p); 
				}
			}
			else if( selectTarget == SelectTarget.Self)
			{
				randomTargets.Add( pvpActor); 
			}
			else
			{
				// All Targets
				randomTargets.AddRange( tmpTargets);
			}
			
			foreach(Enemy pvpTarget in randomTargets)
			{
				if(targetsWillBeIgnored.Contains(pvpTarget))
				{
					// do not buff
					continue;
				}
				
				pvpTarget.AddBuff(buff);
			}
			// PvP handling stops here, so the branches below only run outside PvP.
			return;
		}
		if (selectTarget == SelectTarget.UNDEFINED) selectTarget = SelectTarget.Player;
		
		if (selectTarget == SelectTarget.Player)
		{
			Player.GetInstance().AddBuff(buff);
		}
		else if (selectTarget == SelectTarget.Self)
		{
			// Self on an object with a Monster component buffs the player instead of an Enemy.
			if(GetComponent<Monster>() != null)
			{
				Player.GetInstance().AddBuff(buff);
			}
			else
			{
				GetComponent<Enemy>().AddBuff(buff);
			}
		}
		else if (selectTarget == SelectTarget.SelectedActor)
		{
			// The buff goes out through SendMessage, so any component on the selected object with
			// an AddBuff method receives it; tile selections are skipped.
			if(Labyrinth.GetInstance().mSelectTarget != SelectTarget.Tile && Labyrinth.GetInstance().selectedObject != null)
				Labyrinth.GetInstance().selectedObject.SendMessage("AddBuff", buff);
		}
		else if (selectTarget == SelectTarget.AllEnemies)
		{
			List<GameObject> enemies = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
			for (int i = 0; i < enemies.Count; ++i)
			{
				enemies[i].GetComponent<Enemy>().AddBuff(buff);
			}
		}
		else if (selectTarget == SelectTarget.RandomEnemy)
		{
			List<GameObject> enemies = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
			// This object is taken out of the list so it never picks itself.
			enemies.Remove( gameObject);
			enemies.TrimExcess();
			if(enemies.Count > 0)
                enemies[UnityEngine.Random.Range(0, enemies.Count)].GetComponent<Enemy>().AddBuff(buff);
		}
	}

	/// <summary>
	/// Uses the same non-PvP targeting as BuffTarget but passes inAttack to AddHealth; RandomEnemy
	/// and UNDEFINED do nothing here.
	/// </summary>
	public void									AttackTarget(int inAttack)
	{
		if (selectTarget == SelectTarget.Player)
		{
            Player.GetInstance().AddHealth(inAttack, true, Element.None);
		}
		else if (selectTarget == SelectTarget.Self)
		{
			if(GetComponent<Monster>() != null)
			{
                Player.GetInstance().AddHealth(inAttack, true, Element.None);
			}
			else
			{
				GetComponent<Enemy>().AddHealth(inAttack, false, Element.None, true);
			}
		}
		else if (selectTarget == SelectTarget.SelectedActor)
		{
			if(Labyrinth.GetInstance().mSelectTarget != SelectTarget.Tile && Labyrinth.GetInstance().selectedObject != null)
			Labyrinth.GetInstance().selectedObject.SendMessage("AddHealth", inAttack);
		}
		else if (selectTarget == SelectTarget.AllEnemies)
		{
			List<GameObject> enemies = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
			for (int i = 0; i < enemies.Count; ++i)
			{
				enemies[i].GetComponent<Enemy>().AddHealth(inAttack, false, Element.None, true);
			}
		}
	}

	public override void                     Log                                        ()
	{

	}

    /// <summary>
    /// Returns 0 to count-1 in random order with a forward Fisher-Yates shuffle: position j swaps
    /// with a random position from j to count-1, since Random.Range with ints excludes its upper
    /// bound.
    /// </summary>
    public static List<int> RandomIndices( int count)
    {
        // List containing the indices 0 .. count - 1
        List<int> tmpTiles = new List<int>();
        
        // Fill the list we are defining
        for( int j = 0; j < count; j++)
        {
            tmpTiles.Add( j);
        }
        
        // Randomize the indicies and select them
        for( int j = 0; j < tmpTiles.Count; j++)
        {
            int newIndex = UnityEngine.Random.Range( j, count);	
            int tmpHolder = tmpTiles[ j];			
            tmpTiles[ j] = tmpTiles[ newIndex];
            tmpTiles[ newIndex] = tmpHolder;
        }
        
        return tmpTiles;
    }
}
