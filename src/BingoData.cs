/*
 * Turns the server's bingo JSON (bundle, card and progress) into the card and cell data that the
 * screens use. BingoCardData combines one bundle and one card; with a progress record it takes
 * each cell's status from the record's grid and builds the lines, and without one every cell
 * starts not yet cleared. The cells are then sorted row by row from the top left, and the card id
 * is packed as bundle:card so that BingoIDComponentJSON can split it back. The ToString overrides
 * only format the fields for logging.
 */
using System;
using System.Collections.Generic;

public class BingoLineRewardJSON
{
	public int line;
	public ContentJSON content;

	/// <summary>
	/// content must be set here, because its ToString is called.
	/// </summary>
	public override string ToString()
	{	//	Debug use
		string resText = "{\n";

		resText += string.Format("line = {0}\n", line);
		resText += string.Format("content = {0}\n", content.ToString());

		resText += "}";
		return resText;
	}
}
public class BingoMissionJSON
{
	public string class_id;
	public string name;
}
public class BingoCellJSON
{
	public int x = 0;
	public int y = 0;
	public string note;
	public BingoMissionJSON mission;
	public string param_json;
}
public class BingoCardJSON
{
	public string id;
	public string name;
	public BingoLineRewardJSON[] linerewards;
	public BingoCellJSON[] cells;
}
public class BingoBundleJSON
{
	public string id;
	public string name;
	public bool enable;
	public string open_time;
	public string close_time;
	public BingoCardJSON[] cards;
}
public class BingoLineJSON
{
	public int line;
	/// <summary>
	/// Each inner array is one cell, read as [x, y] by BingoLineData.
	/// </summary>
	public int[][] map;
	/// <summary>
	/// Compared with the map length: a score at least equal to the cell count makes the line a
	/// bingo.
	/// </summary>
	public int score;
}
public class BingoProgressJSON
{
	public string created_at;
	public string expired_at;
	public BingoBundleJSON bundle;
	public BingoCardJSON card;
	/// <summary>
	/// A status grid read as cells[x - 1][y - 1], so the outer index is x; its values are cast to
	/// BingoCellStatus.
	/// </summary>
	public int[][] cells;
	public BingoLineJSON[] lines;
	public int reaches;
	public int bingos;
}

public class BingoIDComponentJSON
{
	private static string separator = ":";
	public string budle_id;
	public string card_id;

	public BingoIDComponentJSON() { }
	public BingoIDComponentJSON(string packedID)
	{
		// Splits on the first separator only, so a card id that holds ':' stays whole: 'b1:c:2'
		// gives bundle 'b1' and card 'c:2'.
		string[] ids = packedID.Split(new string[] { separator }, 2, System.StringSplitOptions.None);

		// With no separator in the string, both ids stay null.
		if (ids.Length >= 2)
		{
			bundle_id = ids[0];
			card_id = ids[1];
		}
	}

#region Property
	/// <summary>
	/// bundle_id reads and writes the budle_id field, so both names reach one value.
	/// </summary>
	public string bundle_id { get { return budle_id; } set { budle_id = value; } }
#endregion	//	Property


#region Method
	/// <summary>
	/// Pack and the string constructor give the parts back only while the bundle id holds no ':'.
	/// </summary>
	public static string Pack(string bundleID, string cardID) { return bundleID + separator + cardID; }
	public string Pack() { return Pack(bundle_id, card_id); }
#endregion	//	Method
}


public class BingoCellData
{
	public int x = 0;
	public int y = 0;
	public string note;
	public MissionJSON mission;
	public BingoCellStatus status;

	public BingoCellData() {}
	public BingoCellData(string bundleID, string cardID, BingoCellJSON cell, BingoCellStatus status = BingoCellStatus.NotYetCleared)
	{
		// A null cell leaves every field at its default, mission included.
		if (cell == null) {	return;	}

		x = cell.x;
		y = cell.y;
		note = cell.note;

		mission = new MissionJSON();
		// Joins bundle, card and coordinates: bundle 'b', card 'c' and cell (2, 3) give 'b:c:2:3',
		// the id that GetCellIncludesMission matches on.
		mission.id = string.Format("{0}:{1}:{2}:{3}", bundleID, cardID, x, y);
		if (cell.mission != null)
		{
			mission.class_id = cell.mission.class_id;
			mission.name = cell.mission.name;
		}
		mission.param_json = cell.param_json;
		// Any status other than NotYetCleared (0) marks the mission cleared.
		mission.cleared = (status != BingoCellStatus.NotYetCleared);

		this.status = status;
	}

	public override string ToString()
	{	//	Debug use
		string resText = "{\n";

		resText += string.Format("x = {0}\n", x);
		resText += string.Format("y = {0}\n", y);
		resText += string.Format("note = {0}\n", note);
		// mission is read here, so the cell must have come from the JSON constructor with a cell.
		resText += string.Format("mission.id = {0}\n", mission.id);
		resText += string.Format("mission.class_id = {0}\n", mission.class_id);
		resText += string.Format("mission.name = {0}\n", mission.name);
		resText += string.Format("mission.param_json = {0}\n", mission.param_json);
		resText += string.Format("status = {0}\n", status);

		resText += "}";
		return resText;
	}
}

public class BingoLineData
{
	public int lineNumber;
	public BingoCellCoordinate[] cellCoords;
	public bool isBingo;

	public BingoLineData() {}
	/// <summary>
	/// isBingo is set when the score reaches the cell count: a 5-cell line with score 5 is a bingo,
	/// and with score 4 it is not. A null line leaves cellCoords null.
	/// </summary>
	public BingoLineData(BingoLineJSON line)
	{
		if (line == null) {	return; }

		//	ライン番号
		lineNumber = line.line;

		//	座標リスト
		cellCoords = new BingoCellCoordinate[line.map.Length];
		for (int index = 0; index < line.map.Length; index++)
		{
			// The first two values of each map entry are x and then y.
			cellCoords[index] = new BingoCellCoordinate(line.map[index][0], line.map[index][1]);
		}

		//	ビンゴかどうか
		isBingo = (line.score >= line.map.Length);
	}

#region Method
	public bool ContainsCellCoordinate(int x, int y)
	{
		// Matches on both coordinates; the result is null when the line lacks that cell.
		BingoCellCoordinate coord = System.Array.Find<BingoCellCoordinate>(cellCoords, item => item.x == x && item.y == y);
		return (coord != null);
	}

	public override string ToString()
	{	//	Debug use
		string resText = "{\n";

		string coordsText = string.Empty;
		foreach (BingoCellCoordinate coord in cellCoords)
		{
			if (!string.IsNullOrEmpty(coordsText))
			{
				coordsText += ", ";
			}
			coordsText += coord.ToString();
		}
		resText += string.Format("lineNumber = {0}\n", lineNumber);
		resText += string.Format("cellCoords = [{0}]\n", coordsText);
		resText += string.Format("isBingo = {0}\n", isBingo);

		resText += "}";
		return resText;
	}
#endregion	//	Method
}

/// <summary>
/// Built from one bundle and one card; progress is passed only for a card that the player has
/// started.
/// </summary>
public class BingoCardData
{
	public string id;
	public string name;
	public BingoLineRewardJSON[] lineRewards;
	public BingoCellData[] cells;
	public bool isEnabled;
	public DateTime distributionStartDateTime;
	public DateTime distributionEndDateTime;
	public bool isStarted;	//	false:未開始, true:開始済み
	public DateTime startDateTime;
	public DateTime expireDateTime;
	public BingoLineData[] lines;
	public BingoIDComponentJSON idComponent;

	public BingoCardData() {}
	public BingoCardData(BingoBundleJSON bundle, BingoCardJSON card, BingoProgressJSON progress = null)
	{
		if (bundle == null || card == null) {	return; }

		// The packed id keeps both parts, and idComponent splits it again for bundleID and cardID.
		id = BingoIDComponentJSON.Pack(bundle.id, card.id);	//	識別子はbundle:card
		idComponent = new BingoIDComponentJSON(id);
		name = card.name;
		lineRewards = card.linerewards;	//	ライン達成報酬リスト

		//	カードに関わるミッション
		if (progress != null)
		{
			List<BingoCellData> resCells = new List<BingoCellData>();
			// The progress grid decides the cell list, with x outer and y inner, both from 1, so a
			// 5 by 5 grid gives 25 cells even when the card lists fewer.
			for (int x = 1; x <= progress.cells.Length; ++x)	//	座標（1, 1）からスタート
			{
				for (int y = 1; y <= progress.cells[x - 1].Length; ++y)
				{
					// A linear search for each grid position, matching the card's cell by its
					// coordinates.
					BingoCellJSON cell = System.Array.Find<BingoCellJSON>(card.cells, item => item.x == x && item.y == y);

					if (cell == null)
					{	// NOTE: ビンゴカードマスタ上のセルの座標と、セル管理データのインデックスが連動していることを前提に処理.
						// A grid position with no card cell gets a blank cell with an empty note,
						// no mission and empty parameters.
						cell = new BingoCellJSON();
						cell.x = x;
						cell.y = y;
						cell.note = string.Empty;
						cell.mission = null;
						cell.param_json = "{}";
					}

					// The grid value, 0 or 1, is cast to the status.
					resCells.Add(new BingoCellData(bundle.id, card.id, cell, (BingoCellStatus)progress.cells[x - 1][y - 1]));
				}
			}
			cells = resCells.ToArray();
		}
		else
		{
			// Without progress the cells are the card's own, all not yet cleared.
			cells = new BingoCellData[card.cells.Length];
			for (int index = 0; index < card.cells.Length; index++)
			{
				cells[index] = new BingoCellData(bundle.id, card.id, card.cells[index], BingoCellStatus.NotYetCleared);
			}	//	for (int index = 0; index < card.cells.Length; index++)
		}

		//	配置順にソート（左上から右下へ向かって走査していけば座標値でソートできる）
		System.Array.Sort<BingoCellData>(cells,
			(item1, item2) =>
			{
				if (item1.x == item2.x && item1.y == item2.y) {	return 0;	}
				// Orders by y and then by x, so (3, 1) comes before (1, 2).
				if (item1.y < item2.y || (item1.y == item2.y && item1.x < item2.x)) {	return -1; }
				return 1;
			}
		);

		//	カード公開設定
		isEnabled = bundle.enable;

		//	カード配信開始時間
		distributionStartDateTime = (!string.IsNullOrEmpty(bundle.open_time)) ? ApplicationManager.GetInstance().GetLocalDateTime(bundle.open_time) : DateTime.MinValue;

		//	カード配信終了時間
		distributionEndDateTime = (!string.IsNullOrEmpty(bundle.close_time)) ? ApplicationManager.GetInstance().GetLocalDateTime(bundle.close_time) : DateTime.MaxValue;

		//	開始済みか
		if (progress != null)	//	ビンゴカード達成情報がある場合
		{
			// A progress record alone marks the card started; a missing created_at or expired_at
			// falls back to MinValue or MaxValue, as the bundle times do.
			isStarted = true;

			//	カード達成開始時間
			startDateTime = (!string.IsNullOrEmpty(progress.created_at)) ? ApplicationManager.GetInstance().GetLocalDateTime(progress.created_at) : DateTime.MinValue;

			//	カード達成終了時間
			expireDateTime = (!string.IsNullOrEmpty(progress.expired_at)) ? ApplicationManager.GetInstance().GetLocalDateTime(progress.expired_at) : DateTime.MaxValue;

			//	ライン集合
			lines = new BingoLineData[progress.lines.Length];
			// lines is set only here, so an unstarted card has null lines, which
			// GetLinesIncludeCellAt treats as empty.
			for (int index = 0; index < progress.lines.Length; index++)
			{
				BingoLineData lineData = new BingoLineData(progress.lines[index]);
				lines[index] = lineData;
			}
		}
		else
		{
			isStarted = false;
		}
	}

#region Property
	/// <summary>
	/// Empty strings when idComponent is null, as for a card built with no bundle or no card.
	/// </summary>
	public string bundleID { get { return (idComponent != null) ? idComponent.bundle_id : string.Empty; } }
	public string cardID { get { return (idComponent != null) ? idComponent.card_id : string.Empty; } }
#endregion	//	Property

#region Method
	public BingoCellData GetCellAt(int x, int y)
	{
		// The first cell with these coordinates, or null.
		return System.Array.Find<BingoCellData>(cells, item => (item.x == x && item.y == y));
	}

	public BingoCellData GetCellIncludesMission(string missionID)
	{
		// Compares against each cell's mission id, such as 'b:c:2:3'.
		return System.Array.Find<BingoCellData>(cells, item => (item.mission.id == missionID));
	}

	public BingoLineData[] GetLinesIncludeCellAt(int x, int y)
	{
		return System.Array.FindAll<BingoLineData>(lines ?? new BingoLineData[0], item => item.ContainsCellCoordinate(x, y));
	}

	/// <summary>
	/// Returns this card's cells whose status differs from the cell at the same coordinates in
	/// target, skipping cells that target lacks. Example: if (2, 3) is cleared here and not yet
	/// cleared in target, that cell is returned with its status from this card.
	/// </summary>
	public BingoCellData[] CompareCellsTo(BingoCardData target)
	{
		List<BingoCellData> resCells = new List<BingoCellData>();

		foreach (BingoCellData cell in cells)
		{
			BingoCellData compiledData = target.GetCellAt(cell.x, cell.y);
			if (compiledData != null && cell.status != compiledData.status)
			{
				resCells.Add(cell);
			}
		}

		return resCells.ToArray();
	}

	public override string ToString()
	{	//	Debug use
		string resText = "{\n";

		//	ライン達成報酬リスト
		string rewardsText = string.Empty;
		// lineRewards must be set here, while lines may be null.
		foreach (BingoLineRewardJSON reward in lineRewards)
		{
			if (!string.IsNullOrEmpty(rewardsText))
			{
				rewardsText += ", ";
			}
			rewardsText += reward.ToString();
		}

		//	カードに関わるミッション
		string cellsText = string.Empty;
		foreach (BingoCellData cell in cells)
		{
			if (!string.IsNullOrEmpty(cellsText))
			{
				cellsText += ", ";
			}
			cellsText += cell.ToString();
		}

		//	ライン集合
		string linesText = string.Empty;
		if (lines != null)
		{
			foreach (BingoLineData line in lines)
			{
				if (!string.IsNullOrEmpty(linesText))
				{
					linesText += ", ";
				}
				linesText += line.ToString();
			}
		}

		resText += string.Format("id = {0}\n", id);
		resText += string.Format("name = {0}\n", name);
		resText += string.Format("lineRewards = [{0}]\n", rewardsText);
		resText += string.Format("cells = [{0}]\n", cellsText);
		resText += string.Format("isEnabled = {0}\n", isEnabled);
		resText += string.Format("distributionStartDateTime = {0}\n", distributionStartDateTime);
		resText += string.Format("distributionEndDateTime = {0}\n", distributionEndDateTime);
		resText += string.Format("isStarted = {0}\n", isStarted);
		resText += string.Format("startDateTime = {0}\n", startDateTime);
		resText += string.Format("expireDateTime = {0}\n", expireDateTime);
		resText += string.Format("lines = [{0}]\n", linesText);

		resText += "}";
		return resText;
	}
#endregion	//	Method
}

public class BingoCellCoordinate
{
	public int x;
	public int y;

	public BingoCellCoordinate() {}
	public BingoCellCoordinate(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString()
	{	//	Debug use
		return string.Format("{{x = {0}, y = {1}}}", x, y);
	}
}
