/*
 * Describes a bundle of rewards and turns it into display text. The rewards are inventory items,
 * monsters, materials and numeric grants such as gold or stamina. ContentJSON is the raw payload,
 * and Content exposes it through camelCase read-only properties. The static IsEmpty decides
 * whether a payload grants anything. GetContentName builds one delimited string with an entry per
 * granted kind, looking names up through InventoryManager, ProfileManager and MonsterManager, so
 * all three must be ready before it runs.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ContentJSON
{
	public InventoryJSON[] inventories;
	/// <summary>
	/// Each entry is either a monster master id (PL plus four digits) or the UID of a monster owned
	/// in the current profile; GetContentName resolves both.
	/// </summary>
	public string[] monsters;
	public string[] materials;
	public int stone;
	public int friend_point;
	public int exp;
	public ContentMonsterRewardJSON[] monster_rewards;
	public int gold;
	public int stamina;
	public int monsterbox;
	public int materialbox;
	/// <summary>
	/// Neither IsEmpty nor GetContentName reads chest.
	/// </summary>
	public string chest;
}

public class ContentMonsterRewardJSON
{
	public string monster_id;
	public int exp;
}

/// <summary>
/// ContentJSON の各フィールドにアクセスしやすいようにしたクラス。
/// このクラスを使って payload から取得した Content のオブジェクトを参照してください。
/// </summary>
public class Content
{
	/// <summary>
	/// Every property reads through to this object on each access, so later changes to the wrapped
	/// ContentJSON show up. A null argument makes every property throw.
	/// </summary>
	ContentJSON mContentJSON;

	public Content(ContentJSON inContentJSON) {
		mContentJSON = inContentJSON;
	}

	public InventoryJSON[] inventories { get { return mContentJSON.inventories; } }
	public string[] monsters { get { return mContentJSON.monsters; } }
	public string[] materials { get { return mContentJSON.materials; } }
	public ContentMonsterRewardJSON[] monsterRewards { get { return mContentJSON.monster_rewards; } }
	public int stone { get { return mContentJSON.stone; } }
	public int friendPoint { get { return mContentJSON.friend_point; } }
	public int exp { get { return mContentJSON.exp; } }
	public int gold { get { return mContentJSON.gold; } }
	public int stamina { get { return mContentJSON.stamina; } }
	public int monsterbox { get { return mContentJSON.monsterbox; } }
	public int materialbox { get { return mContentJSON.materialbox; } }
	public string chest { get { return mContentJSON.chest; } }

	/// <summary>
	/// An array field counts as content once it has one element, but a number counts only when it
	/// is above zero. So a payload with no array entries, gold 0 and stamina -5 is empty. A null
	/// payload is empty too.
	/// </summary>
	public static bool IsEmpty(ContentJSON inContentJSON) {
		if (inContentJSON == null) {
			return true;
		}

		// 個数が 0 以外の要素があったら、空ではないので false を返す。

		if (inContentJSON.inventories != null && inContentJSON.inventories.Length > 0) {
			return false;
		}

		if (inContentJSON.monsters != null && inContentJSON.monsters.Length > 0) {
			return false;
		}

		if (inContentJSON.materials != null && inContentJSON.materials.Length > 0) {
			return false;
		}

		if (inContentJSON.monster_rewards != null && inContentJSON.monster_rewards.Length > 0) {
			return false;
		}

		if (inContentJSON.stone > 0) {
			return false;
		}

		if (inContentJSON.friend_point > 0) {
			return false;
		}

		if (inContentJSON.exp > 0) {
			return false;
		}

		if (inContentJSON.gold > 0) {
			return false;
		}

		if (inContentJSON.stamina > 0) {
			return false;
		}

		if (inContentJSON.monsterbox > 0) {
			return false;
		}

		if (inContentJSON.materialbox > 0) {
			return false;
		}

		return true;
	}

	public bool IsEmpty() {
		return true;
	}

	/// <summary>
	/// Content オブジェクトから、表示に使う名前リストを作り出す。
	/// </summary>
	/// <returns>The content name.</returns>
	/// <param name="content">Content.</param>
	public static string GetContentName(ContentJSON content, string format = null, string delimiter = "、") {
		if (content == null) {
			return string.Empty;
		}

		List<string> stringList = new List<string>();
		// Each section below reassigns format, so the caller's value is kept here and each section
		// chooses again between it and that kind's default.
		string requestedFormat = format;

		if (content.inventories != null) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name}×{amount}" : requestedFormat;
			foreach (InventoryJSON inventory in content.inventories) {
				InventoryMasterJSON inventoryMaster = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
				// Amounts use the "#,0" pattern, so 1234 shows a group separator from the current
				// culture, such as 1,234.
				stringList.Add(TextFormatter.Format(format, new object[] {
					"name", inventoryMaster.name,
					"amount", string.Format("{0:#,0}", inventory.count)
				}));
			}
		}

		if (content.monsters != null) {
			// The list keeps each distinct id in first-seen order, and the dictionary counts
			// repeats. For PL0012, PL0012 and the UID of an owned PL0015, two entries come out:
			// the first name with amount 2, then the second name alone.
			List<string> typesOfMonsters = new List<string>();
			Dictionary<string, int> typesOfMonsterCounts = new Dictionary<string, int>();
			foreach (string monsterRewardID in content.monsters) {
				string monsterID;
				// A master id is used as is. Any other string is treated as an owned monster's UID
				// in the current profile and replaced by that monster's master id.
				if (Regex.IsMatch(monsterRewardID, @"^PL\d{4}$")) {
					monsterID = monsterRewardID;
				} else {
					MonsterData monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(monsterRewardID);
					monsterID = monsterData.mID;
				}
				if (!typesOfMonsters.Contains(monsterID)) {
					typesOfMonsters.Add(monsterID);
				}
				if (typesOfMonsterCounts.ContainsKey(monsterID)) {
					typesOfMonsterCounts[monsterID]++;
				} else {
					typesOfMonsterCounts.Add(monsterID, 1);
				}
			}
			format = string.IsNullOrEmpty(requestedFormat) ? "{name}×{amount}" : requestedFormat;
			foreach (string typesOfMonster in typesOfMonsters) {
				MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(typesOfMonster);
				// A single copy shows just the name, without the format, even when the caller
				// passed one.
				if (typesOfMonsterCounts[typesOfMonster] >= 2) {
					stringList.Add(TextFormatter.Format(format, new object[] {
						"name", monsterArchetype.mName,
						"amount", string.Format("{0:#,0}", typesOfMonsterCounts[typesOfMonster])
					}));
				} else {
					stringList.Add(monsterArchetype.mName);
				}
			}
		}

		if (content.materials != null) {
			List<string> typesOfMaterials = new List<string>();
			Dictionary<string, int> typesOfMaterialCounts = new Dictionary<string, int>();
			// Uses the same grouping as monsters: MT plus four digits marks a material master id,
			// and other strings are resolved as owned material UIDs.
			foreach (string materialRewardID in content.materials) {
				string materialID;
				if (Regex.IsMatch(materialRewardID, @"^MT\d{4}$")) {
					materialID = materialRewardID;
				} else {
					MaterialData materialData = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(materialRewardID);
					materialID = materialData.mID;
				}

				if (!typesOfMaterials.Contains(materialID)) {
					typesOfMaterials.Add(materialID);
				}
				if (typesOfMaterialCounts.ContainsKey(materialID)) {
					typesOfMaterialCounts[materialID]++;
				} else {
					typesOfMaterialCounts.Add(materialID, 1);
				}
			}
			format = string.IsNullOrEmpty(requestedFormat) ? "{name}×{amount}" : requestedFormat;
			foreach (string typesOfMaterial in typesOfMaterials) {
				MaterialArchetype materialArchetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(typesOfMaterial);
				if (typesOfMaterialCounts[typesOfMaterial] >= 2) {
					stringList.Add(TextFormatter.Format(format, new object[] {
						"name", materialArchetype.mName,
						"amount", string.Format("{0:#,0}", typesOfMaterialCounts[typesOfMaterial])
					}));
				} else {
					stringList.Add(materialArchetype.mName);
				}
			}
		}

		// Each numeric grant is added only when positive, with its own fixed label and a default
		// format that carries its unit.
		if (content.stone > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}個" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "賢者の石",
				"amount", string.Format("{0:#,0}", content.stone)
			}));
		}

		if (content.friend_point > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}枚" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "錬成コイン",
				"amount", string.Format("{0:#,0}", content.friend_point)
			}));
		}

		if (content.exp > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}ポイント" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "EXP",
				"amount", string.Format("{0:#,0}", content.exp)
			}));
		}

		if (content.gold > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}ゴールド" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "ゴールド",
				"amount", string.Format("{0:#,0}", content.gold)
			}));
		}

		if (content.stamina > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}ポイント" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "スタミナ",
				"amount", string.Format("{0:#,0}", content.stamina)
			}));
		}

		if (content.monsterbox > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}体" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "モンスターの所持上限",
				"amount", string.Format("{0:#,0}", content.monsterbox)
			}));
		}

		if (content.materialbox > 0) {
			format = string.IsNullOrEmpty(requestedFormat) ? "{name} {amount}個" : requestedFormat;
			stringList.Add(TextFormatter.Format(format, new object[] {
				"name", "進化素材の所持上限",
				"amount", string.Format("{0:#,0}", content.materialbox)
			}));
		}

		return string.Join(delimiter, stringList.ToArray());
	}
}
