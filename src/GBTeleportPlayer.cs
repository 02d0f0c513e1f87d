/*
 * Moves the player onto the selected tile when the selection mode is EmptyOpenTile and the tile is
 * open and walkable, then refreshes the labyrinth. The chain continues either way.
 */
using UnityEngine;

public class GBTeleportPlayer : GambitCommand {

	public override void PlayAction()
	{

		Labyrinth lb = Labyrinth.GetInstance();
		
		Tile target = null;
		
		//選択しているターゲットがマスだったら実行する。
		if(lb.mSelectTarget == SelectTarget.EmptyOpenTile)
		{
			target = lb.selectedObject.GetComponent<Tile>();
		}
		
		if(target != null && target.open && target.walkable)
		{
			Player pl = Player.GetInstance();
			

			pl.row = target.row;
			pl.col = target.col;
			// The sprite takes the tile's world position, then its local z is reset to 0.
			pl.playerSprite.transform.position = target.transform.position;
			Vector3 newPos = pl.playerSprite.transform.localPosition;
			newPos.z = 0.0f;
			pl.playerSprite.transform.localPosition = newPos;
			pl.FaceCurrentDirection();
			
			lb.UpdateLabyrinth(false);
		}
		
		
		PlayNextCommand();
	}
	
	
	//Msgテスト関数
	public override void Log()
	{
		
	}
	
}
