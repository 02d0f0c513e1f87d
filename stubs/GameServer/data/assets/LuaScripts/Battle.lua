-- Battle tables of the game's Lua side, loaded with `require "Battle"` before a labyrinth and after each asset update.
ActiveSkills = ActiveSkills or {}
PassiveSkills = PassiveSkills or {}
EnemySkills = EnemySkills or {}
Items = Items or {}

-- An enemy takes its skill's commands only once these tables are loaded.
isLoadedBattleScripts = true

-- The skill attacks multiply their damage by this.
function _testSkillAttackDamageMultiplier()
	return 1
end

-- A skill's or an item's OnActive registers the commands (GambitCommand classes and their parameters) that GambitPlayer plays when it is used; OnFinish runs after the last one.
-- A skill's PvP table is what the skill does in a PvP battle.

-- The function that registers the commands of id: each seed is a GambitCommand class and its parameters.
local function Commands(id, seeds)
	return function()
		StartRegisterSkill(id)
		for _, seed in ipairs(seeds) do
			AddSkillSeed(seed[1], seed[2], "")
		end
		RegisterSkill()
	end
end

-- An attack of the element on one chosen enemy.
local function SingleAttack(id, element, description)
	return {
		OnActive = Commands(id, { { "GBSelectEnemy", "" }, { "GBElementAttackSingle", element .. ",1.5" } }),
		PvP = { Type = "Attack", Element = element, ParamType = "Modifier", Param = 1.5, RequiredSkillPoints = 3, Description = description },
	}
end

ActiveSkills.AS0001 = SingleAttack("AS0001", "Fire", "敵1体に火属性の攻撃")

ActiveSkills.AS0002 = {
	OnActive = Commands("AS0002", { { "GBRestoreLife", "0.3,true" } }),
	PvP = { Type = "Health", ParamType = "Modifier", Param = 0.3, RequiredSkillPoints = 4, Description = "味方1体のHPを回復する" },
}

ActiveSkills.AS0003 = SingleAttack("AS0003", "Green", "敵1体に木属性の攻撃")

ActiveSkills.AS0004 = {
	OnActive = Commands("AS0004", { { "GBSelectFog", "" }, { "GBRemovePointedFog", "" } }),
}

PassiveSkills.PS0001 = {
	PvPDescription = "チームの攻撃力が1.1倍になる",
}

-- An enemy's turn ends with GBWaitTurn, which hands the turn back (Enemy.FinishAnimation).
EnemySkills.ES0001 = {
	OnTurn = Commands("ES0001", { { "GBEnemyAttack", "1.0" }, { "GBWaitTurn", "" } }),
}

Items.IT0001 = {
	Label = "回復薬",
	OnActive = Commands("IT0001", { { "GBPlaySE", "GetItem" }, { "GBWaitTime", "0.5" }, { "GBRunLuaScript", "Flag.usedPotionCount = (Flag.usedPotionCount or 0) + 1" } }),
	OnFinish = function()
		Flag.lastUsedItem = "IT0001"
	end,
}

-- The bomb hits every enemy of the floor: used from its tile, it has no target to wait for.
Items.IT0002 = {
	Label = "爆弾",
	OnActive = Commands("IT0002", { { "GBElementAttackAllStatic", "None,30" } }),
}

-- A locked chest opens with its key (a draw of OpenWithKeyGachaID, paid with the key) or by force (a draw of ForceOpenGachaID).
Items.IT0003 = {
	TitleMessage = "鍵のかかった宝箱",
	BodyMessage = "鍵で開けるか、力づくで開けますか？",
	KeyInventoryID = "IN0031",
	OpenWithKeyGachaID = "chest_key",
	ForceOpenGachaID = "chest_force",
	OnActive = Commands("IT0003", { { "GBOpenLockedTreasureChest", "" } }),
}
