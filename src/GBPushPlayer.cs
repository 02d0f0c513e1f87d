using UnityEngine;
using System.Collections;

/// <summary>
/// Pushes the player up to tileAmount tiles straight away from the enemy that owns this command.
/// </summary>
public class GBPushPlayer : GambitCommand {
    
	private const float kPushTime = 0.25f;
	
    public int tileAmount;
	
    public GBPushPlayer() {}
	
    public override void InitParams(string paramJson) {
        
		// A bad param logs an error and the push becomes 0 tiles.
		if (!int.TryParse(paramJson, out tileAmount)) {
			Debug.LogError("Invalid Param Detected = " + paramJson);
			tileAmount = 0;
		}
    }
    
    public override void PlayAction() {
		
		// the enemy who is going to push the player
		Enemy targetEnemy = GetComponent<Enemy>();
		Tile enemyTile = targetEnemy.parentTile;
		
		// get the target player tile and lab
		Player player = Player.GetInstance();
		Tile playerTile = player.GetCurrentTile();
		Labyrinth lab = Labyrinth.GetInstance();
		
		// assume we started at where we are
		int checkRow = playerTile.row;
		int checkCol = playerTile.col;
		// Direction is fixed by the start tiles, and a row difference wins over a column one.
		// Player row 2, enemy row 3, tileAmount 2: rows 1 then 0 are checked.
		Tile finalPushTile = playerTile;
		
		// let's start pushing
		for (int pushIndex = 0; pushIndex < tileAmount; pushIndex++) {
			
			// first. update the check points to see where we are going and stop until we hit max
			if (playerTile.row < enemyTile.row) {
				checkRow--;
			} else if (playerTile.row > enemyTile.row) {
				checkRow++;
			} else if (playerTile.col < enemyTile.col) {
				checkCol--;
			} else if (playerTile.col > enemyTile.col) {
				checkCol++;
			}
			
			// prevent going over the amounts of tiles in our labyrinth
			if ( (checkRow < 0) || (checkRow >= 5) || (checkCol < 0) || (checkCol >= 6) ) {
				// The grid is taken as 5 rows by 6 columns. The push stops at the edge.
				break;
			}
			
			// open that blocked tile just in case it's close
			Tile nextTile = lab.mTiles[checkRow, checkCol].GetComponent<Tile>();
			// Each checked tile is opened before the pushable test, even the one that stops the
			// push.
			nextTile.OpenTile(true, false, false, true, false, false, true);
			
			// can we push? if not, stop here and do not push forward
			if (nextTile.pushable) {
				finalPushTile = nextTile;
			} else {
				break;
			}
		}
		
		
		
		// if we're going to actually move
		if (playerTile != finalPushTile) {
			
			// set player new position
			player.row = finalPushTile.row;
			player.col = finalPushTile.col;
			
			// push
			Hashtable htr = new Hashtable();
			// Row and col are already set. The tween only moves the sprite group.
			htr.Add("x", finalPushTile.transform.position.x);
			htr.Add("y", finalPushTile.transform.position.y);
			htr.Add("time", kPushTime);
			htr.Add("easetype", "linear");
			htr.Add("OnComplete", "FinishPush");
			iTween.MoveTo(player.mPlayerGroup, htr);
			
			player.PlayDamageAnimation(false, targetEnemy);
			player.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
			player.mPlayerSprite.GetComponent<SsSprite>().Play();
		}
		
		
		
		if (AudioManager.GetInstance() != null) {
        	AudioManager.GetInstance().PlaySE("Damage", 1.0f, 1.0f, 0.0f, 0.0f);
		}
        
        // The chain continues without waiting for the tween. The damage sound plays even when the
        // player does not move.
        PlayNextCommand();
    }
	
	
	public void FinishPush() {
		if (Player.GetInstance().health > 0) {
			Player.GetInstance().FaceCurrentDirection();
		}
	}
	
    public override void Log() {
        Debug.Log("PlayGambitPushPlayer :" + tileAmount);
    }
}
