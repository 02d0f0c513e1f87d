/*
 * Wraps one lottery result and works out what kind of reward it holds by probing the content in a
 * fixed order: monster, material, inventory, then philosopher's stones, friend points and gold.
 * Each instance getter forwards to a static getter. The static getters accept either a ContentJSON
 * or a PvpLotteryJSON, and unwrap the latter by recursing into its content field. Null or any
 * other type yields null or zero. GetRarity and GetTextureURL branch on the type chosen in the
 * constructor, so they show only the reward kind that won the classification.
 */
using UnityEngine;

/// <summary>
/// 抽選結果のアイテム
/// </summary>
public class GachaReceivedItem {
	/// <summary>
	/// Kept as an untyped object so it can be either a ContentJSON or a PvpLotteryJSON; every
	/// getter re-reads values from it on each call rather than caching them.
	/// </summary>
	public object content;					// 抽選結果のコンテンツ
	/// <summary>
	/// Set only in the constructor, from the first check that matches.
	/// </summary>
	public GachaReceivedItemType type;		// アイテムタイプ
	
	/// <summary>
	/// 抽選結果のアイテムを識別する
	/// </summary>
	public GachaReceivedItem(object content){
		this.content = content;
		// The order of checks is the priority. Content carrying both a monster and stones is
		// classified as Monster, and its stone count is then ignored by GetTextureURL and
		// GetRarity.
		if(GachaReceivedItem.GetMonsterData(this.content) != null){
			this.type = GachaReceivedItemType.Monster;
		}
		else if(GachaReceivedItem.GetMaterialData(this.content) != null){
			this.type = GachaReceivedItemType.Material;
		}
		else if(GachaReceivedItem.GetInventory(this.content) != null){
			this.type = GachaReceivedItemType.Inventory;
		}
		else if(GachaReceivedItem.GetPhilosophersStones(this.content) >= 1){
			this.type = GachaReceivedItemType.PhilosophersStones;
		}
		else if(GachaReceivedItem.GetFriendPoints(this.content) >= 1){
			this.type = GachaReceivedItemType.FriendPoints;
		}
		else if(GachaReceivedItem.GetGold(this.content) >= 1){
			this.type = GachaReceivedItemType.Gold;
		}
	}
	
	/// <summary>
	/// レアリティを取得
	/// </summary>
	public Rarity GetRarity(){
		// Stays None for every type other than Monster or Material, and when the data lookup
		// returns null.
		Rarity result = Rarity.None;
		if(this.type == GachaReceivedItemType.Monster){
			MonsterData data = this.GetMonsterData();
			if(data != null){
				// Rarity comes from the archetype looked up by the data's mID, not from the owned
				// instance itself.
				MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
				result = archetype.mRarity;
			}
		}
		else if(this.type == GachaReceivedItemType.Material){
			MaterialData data = this.GetMaterialData();
			if(data != null){
				MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(data.mID);
				result = archetype.mRarity;
			}
		}
		return result;
	}
	
	/// <summary>
	/// 当選したモンスターを取得
	/// </summary>
	public MonsterData GetMonsterData(){
		return GachaReceivedItem.GetMonsterData(this.content);
	}
	
	/// <summary>
	/// 当選したモンスターを取得
	/// </summary>
	public static MonsterData GetMonsterData(object content){
		// モンスター
		MonsterData result = null;
		// The empty branch lets null content fall through to returning the null result.
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			if(((ContentJSON)content).monsters != null){
				foreach(string uid in ((ContentJSON)content).monsters){
					// The uid is resolved against the current profile, so the received monster has
					// to already be present there to be found.
					MonsterData _data = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(uid);
					// Entries whose mID is empty are skipped. Only the first entry with an ID is
					// returned, and any later monsters in the list are ignored.
					if(string.IsNullOrEmpty(_data.mID) == false){
						result = _data;
						break;
					}
				}
			}
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			// Recursing unwraps the PvpLotteryJSON and applies the same ContentJSON rules to its
			// inner content.
			result = GachaReceivedItem.GetMonsterData( ((PvpLotteryJSON)content).content );
		}
		return result;
	}
	
	/// <summary>
	/// 当選した進化素材を取得
	/// </summary>
	public MaterialData GetMaterialData(){
		return GachaReceivedItem.GetMaterialData(this.content);
	}
	
	/// <summary>
	/// 当選した進化素材を取得
	/// </summary>
	public static MaterialData GetMaterialData(object content){
		// 進化素材
		MaterialData result = null;
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			if(((ContentJSON)content).materials != null){
				foreach(string uid in ((ContentJSON)content).materials){
					// Materials are resolved through the current profile in the same way as
					// monsters, returning the first one with a non-empty mID.
					MaterialData _data = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(uid);
					if(string.IsNullOrEmpty(_data.mID) == false){
						result = _data;
						break;
					}
				}
			}
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			result = GachaReceivedItem.GetMaterialData( ((PvpLotteryJSON)content).content );
		}
		return result;
	}
	
	/// <summary>
	/// 当選したアイテムを取得
	/// </summary>
	public InventoryJSON GetInventory(){
		return GachaReceivedItem.GetInventory(this.content);
	}
	
	/// <summary>
	/// 当選したアイテムを取得
	/// </summary>
	public static InventoryJSON GetInventory(object content){
		// アイテム
		InventoryJSON result = null;
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			if(((ContentJSON)content).inventories != null){
				foreach(InventoryJSON inventory in ((ContentJSON)content).inventories){
					// Null entries are skipped, and the first non-null inventory is the one
					// reported.
					if(inventory != null){
						result = inventory;
						break;
					}
				}
			}
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			result = GachaReceivedItem.GetInventory( ((PvpLotteryJSON)content).content );
		}
		return result;
	}

	/// <summary>
	/// 取得した賢者の石の数
	/// </summary>
	public int GetPhilosophersStones(){
		return GachaReceivedItem.GetPhilosophersStones(this.content);
	}
	
	/// <summary>
	/// 取得した賢者の石の数
	/// </summary>
	public static int GetPhilosophersStones(object content){
		// 賢者の石
		int result = 0;
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			// The amount is returned as stored, so zero or negative values make the constructor's
			// at-least-1 check fail.
			result = ((ContentJSON)content).stone;
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			result = GachaReceivedItem.GetPhilosophersStones( ((PvpLotteryJSON)content).content );
		}
		return result;
	}
	
	/// <summary>
	/// 取得したとももポイント
	/// </summary>
	public int GetFriendPoints(){
		return GachaReceivedItem.GetFriendPoints(this.content);
	}
	
	/// <summary>
	/// 取得したとももポイント
	/// </summary>
	public static int GetFriendPoints(object content){
		// とももポイント
		int result = 0;
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			result = ((ContentJSON)content).friend_point;
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			result = GachaReceivedItem.GetFriendPoints( ((PvpLotteryJSON)content).content );
		}
		return result;
	}
	
	/// <summary>
	/// 取得したオゼ
	/// </summary>
	public int GetGold(){
		return GachaReceivedItem.GetGold(this.content);
	}
	
	/// <summary>
	/// 取得したオゼ
	/// </summary>
	public static int GetGold(object content){
		// オゼ
		int result = 0;
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			result = ((ContentJSON)content).gold;
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			result = GachaReceivedItem.GetGold( ((PvpLotteryJSON)content).content );
		}
		return result;
	}
	
	/// <summary>
	/// コンテンツを取得
	/// </summary>
	public ContentJSON GetContent(){
		return GachaReceivedItem.GetContent(this.content);
	}
	
	/// <summary>
	/// コンテンツを取得
	/// </summary>
	public static ContentJSON GetContent(object content){
		// コンテンツ
		ContentJSON result = null;
		if(content == null){
		}
		else if(content.GetType() == typeof(ContentJSON)){
			result = ((ContentJSON)content);
		}
		else if(content.GetType() == typeof(PvpLotteryJSON)){
			// A PvpLotteryJSON yields its inner ContentJSON, so callers always receive the
			// unwrapped form or null.
			result = GachaReceivedItem.GetContent( ((PvpLotteryJSON)content).content );
		}
		return result;
	}
	
	/// <summary>
	/// テクスチャURLを取得
	/// </summary>
	public string GetTextureURL(){
		string url = string.Empty;
		// モンスター
		if(this.type == GachaReceivedItemType.Monster){
			MonsterData data = this.GetMonsterData();
			if(data != null){
				url = FileUtility.MonsterTextureURL(data.mID);
			}
		}
		// 進化素材
		else if(this.type == GachaReceivedItemType.Material){
			MaterialData data = this.GetMaterialData();
			if(data != null){
				url = FileUtility.EvolutionMaterialTextureURL(data.mID);
			}
		}
		// アイテム
		else if(this.type == GachaReceivedItemType.Inventory){
			InventoryJSON item = this.GetInventory();
			if(item != null){
				// Inventory icons are keyed by the item's master_id.
				url = FileUtility.ResourceURL("Icons", item.master_id, "f", "png");
			}
		}
		// 賢者の石・とももポイント・オゼ
		else {
			// This branch also runs for any type not listed above. In that case reward stays empty
			// and a URL is still built from it.
			string reward = string.Empty;
			if(this.type == GachaReceivedItemType.PhilosophersStones){
				reward = "SAGE_STONE";
			}
			else if(this.type == GachaReceivedItemType.FriendPoints){
				reward = "friend_point";
			}
			else if(this.type == GachaReceivedItemType.Gold){
				reward = "gold";
			}
			url = FileUtility.ResourceURL("Icons", reward, "f", "png");
		}
		
		return url;
	}

}
