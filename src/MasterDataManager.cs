/*
 * Downloads the master data tables one at a time in a fixed order and hands each parsed response
 * to the manager that owns that table. progress holds the current step:
 * CreateCurrentProgressRequest builds the request for it, UpdateProgress parses the response and
 * moves one step on, and NextUpdateProgress either requests the next table or calls cb once all
 * steps are done. A failed request shows an alert whose retry re-sends the same step. No cancel
 * action is passed to that alert, so cb is never called on a failed path.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class MasterDataManager
{
		/// <summary>
		/// IsComplete compares the raw enum value of progress against this, so loading ends once
		/// progress has been advanced to the value 13.
		/// </summary>
		const int PROGRESS_COUNT = 13;

		/// <summary>
		/// Read by both the request builder and the parser, so it must advance only after a
		/// response is parsed, or the wrong table would be parsed.
		/// </summary>
		MasterDataUpdateProgress progress;
	
		private static MasterDataManager instance = null;
	
		public static MasterDataManager GetInstance ()
		{
				if (instance == null) {
						instance = new MasterDataManager ();
				}
		
				return instance;
		}

		public void StartUpdateMasterDataRequest (Action cb)
		{
				// InitProgress must run first; calling this again restarts from the first table.
				this.InitProgress ();
				this.UpdateMasterData (cb);
		}

		void UpdateMasterData (Action cb)
		{
				NetworkRequest request = GetInstance ().CreateCurrentProgressRequest ();
				request.Send ((NetworkResponse response) => {
						// Each step starts the next from its own success callback, so only one
						// master request is in flight at a time.
						this.NextUpdateProgress (response, cb);
				}, (response) => {

						PLNetworkManager.ShowNetworkErrorAlertView ("通信に失敗しました:033", response.error, () => {
								this.RetryUpdateMasterData (cb);
						}, null);
				});
		}

		void NextUpdateProgress (NetworkResponse response, Action cb)
		{
				this.UpdateProgress (response);
				if (this.IsComplete ()) {
						cb ();
				} else {
						this.UpdateMasterData (cb);
				}
		}

		void RetryUpdateMasterData (Action cb)
		{
				this.UpdateMasterData (cb);
		}

		void InitProgress ()
		{
				this.progress = MasterDataUpdateProgress.ACTIVE_SKILL;
		}

		void UpdateProgress (NetworkResponse response)
		{
				// Once complete, further responses are ignored and progress is not moved.
				if ((int)this.progress >= PROGRESS_COUNT) {
						return;
				}

				// Each case parses the whole result as an array of its type, except GROWTHTABLE,
				// whose result is an object of arrays keyed by string.
				switch (this.progress) {
				case MasterDataUpdateProgress.ACTIVE_SKILL:
						{
								ActiveSkillJSONContainer[] json = JsonMapper.ToObject<ActiveSkillJSONContainer[]> (response.result);
								SkillManager.GetInstance ().PopulateActiveSkills (json);
						}
						break;
				case MasterDataUpdateProgress.PASSIVE_SKILL:
						{
								PassiveSkillJSONContainer[] json = JsonMapper.ToObject<PassiveSkillJSONContainer[]> (response.result);
								SkillManager.GetInstance ().PopulatePassiveSkills (json);
						}
						break;
				case MasterDataUpdateProgress.ENEMY_SKILL:
						{
								EnemySkillJSONContainer[] json = JsonMapper.ToObject<EnemySkillJSONContainer[]> (response.result);
								SkillManager.GetInstance ().PopulateEnemySkills (json);
						}
						break;
				case MasterDataUpdateProgress.ITEM:
						{
								ItemMasterJSON[] json = JsonMapper.ToObject<ItemMasterJSON[]> (response.result);
								ItemManager.GetInstance ().PopulateItemMaster (json);
						}
						break;
				case MasterDataUpdateProgress.MATERIAL:
						{
								MaterialArchetypeJSONContainer[] json = JsonMapper.ToObject<MaterialArchetypeJSONContainer[]> (response.result);
								MonsterManager.GetInstance ().PopulateMaterialTable (json);
						}
						break;
				case MasterDataUpdateProgress.MONSTER:
						{
								MonsterArchetypeJSONContainer[] json = JsonMapper.ToObject<MonsterArchetypeJSONContainer[]> (response.result);
								MonsterManager.GetInstance ().PopulateMonsterTable (json);
						}
						break;
				case MasterDataUpdateProgress.INVENTORY:
						{
								InventoryMasterJSON[] json = JsonMapper.ToObject<InventoryMasterJSON[]> (response.result);
								InventoryManager.GetInstance ().PopulateInventoryMaster (json);
						}
						break;
				case MasterDataUpdateProgress.PLAYER_RANK:
						{
								PlayerRankTableJSON[] json = JsonMapper.ToObject<PlayerRankTableJSON[]> (response.result);
								PlayerRankManager.GetInstance ().PopulatePlayerRank (json);
						}
						break;
				case MasterDataUpdateProgress.EXPTABLE:
						{
								ExpTableJSON[] json = JsonMapper.ToObject<ExpTableJSON[]> (response.result);
								ExpTableManager.GetInstance ().PopulateExpTable (json);
						}
						break;
				case MasterDataUpdateProgress.GROWTHTABLE:
						{
								Dictionary<string, GrowthTableJSON[]> json = JsonMapper.ToObject<Dictionary<string, GrowthTableJSON[]>> (response.result);
								GrowthTableManager.GetInstance ().PopulateGrowthTable (json);
						}
						break;
				case MasterDataUpdateProgress.ASSET:
						{
								AssetJSON[] json = JsonMapper.ToObject<AssetJSON[]> (response.result);
								AssetManager.GetInstance ().PopulateAssetMaster (json);
						}
						break;
				case MasterDataUpdateProgress.PVP_RANKTABLE:
						{
								PvpRankTableJSON[] json = JsonMapper.ToObject<PvpRankTableJSON[]> (response.result);
								PvpManager.GetInstance ().PopulateRankTables (json);
						}
						break;
				case MasterDataUpdateProgress.PVP_RANKINGCLASS:
						{
								PvpDailyRankingClassJSON[] json = JsonMapper.ToObject<PvpDailyRankingClassJSON[]> (response.result);
								PvpManager.GetInstance ().PopulateRankingClasses (json);
						}
						break;
				}
		
				// Moves to the next enum value. Example: after ACTIVE_SKILL is parsed, the next
				// request built is for the value that follows it.
				this.progress = this.progress + 1;
		}

		public bool IsComplete ()
		{
				return (int)this.progress >= PROGRESS_COUNT;
		}

		/// <summary>
		/// Looked up by value, so the case order here does not set the load order; the enum's value
		/// order does.
		/// </summary>
		NetworkRequest CreateCurrentProgressRequest ()
		{
				NetworkRequest request = null;
				switch (this.progress) {
				case MasterDataUpdateProgress.ACTIVE_SKILL:
						request = PLNetworkManager.Instance.ShowActiveSkillMaster (true);
						break;
				case MasterDataUpdateProgress.PASSIVE_SKILL:
						request = PLNetworkManager.Instance.ShowPassiveSkillMaster (true);
						break;
				case MasterDataUpdateProgress.ENEMY_SKILL:
						request = PLNetworkManager.Instance.ShowEnemySkillMaster (true);
						break;
				case MasterDataUpdateProgress.ITEM:
						request = PLNetworkManager.Instance.ShowItemMaster (true);
						break;
				case MasterDataUpdateProgress.INVENTORY:
						request = PLNetworkManager.Instance.ShowInventoryMaster (true);
						break;
				case MasterDataUpdateProgress.MATERIAL:
						request = PLNetworkManager.Instance.ShowMaterialMaster (true);
						break;
				case MasterDataUpdateProgress.MONSTER:
						request = PLNetworkManager.Instance.ShowMonsterMaster (true);
						break;
				case MasterDataUpdateProgress.PLAYER_RANK:
						request = PLNetworkManager.Instance.ShowPlayerrankMaster (true);
						break;
				case MasterDataUpdateProgress.EXPTABLE:
						request = PLNetworkManager.Instance.ShowExpTableMaster (true);
						break;
				case MasterDataUpdateProgress.GROWTHTABLE:
						request = PLNetworkManager.Instance.ShowGrowthTableMaster (true);
						break;
				case MasterDataUpdateProgress.ASSET:
						request = PLNetworkManager.Instance.ShowAssetMaster (true);
						break;
				case MasterDataUpdateProgress.PVP_RANKTABLE:
						request = PLNetworkManager.Instance.PvpRanktableRequest ();
						break;
				case MasterDataUpdateProgress.PVP_RANKINGCLASS:
						request = PLNetworkManager.Instance.PvpDrClassRequest ();
						break;
				}

				return request;
		}
}
