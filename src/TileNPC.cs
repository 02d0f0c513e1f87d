/*
 * An NPC on a tile. Start reads its index from the tile data. A click that lets the player target
 * the tile opens the first NPC dialogue whose parameter parses to that index.
 */
using UnityEngine;

public class TileNPC : TileObject
{
	public bool mbInteracted;

	private int mNPCIndex;

	private TileNPC()
	{
		mTileObjectType = TileObjectType.NPC;
	}
	
	void Start()
	{
		mTileObjectType = TileObjectType.NPC;
		mNPCIndex = mParentTile.GetComponent<Tile>().mTileData.nid;
	}

	public override bool OnClick()
	{
		Player lPlayer = Player.GetInstance();
		if( lPlayer.SetTargetTile( mParentTile.gameObject, false, false ) )
		{
			Labyrinth lLabyrinth = Labyrinth.GetInstance();
			for(int i = 0; i < Labyrinth.GetInstance().mJSONLabyrinthData.dialogues.Count; ++i) {
				if(lLabyrinth.mJSONLabyrinthData.dialogues[i].type == DialogueEventType.NPCDialogue) {
					int value = 0;
					// A parameter that fails to parse becomes 0, so it matches an NPC with index
					// 0.
					int.TryParse(lLabyrinth.mJSONLabyrinthData.dialogues[i].parameter, out value);
					if( value == mNPCIndex)
					{
						DialogueManager.GetInstance().OpenJSONString(lLabyrinth.mJSONLabyrinthData.dialogues[i].text, true);
						mbInteracted = true;
						break;
					}
				}
			}
		}
		return true;
	}
}
