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

-- An attack of the element on one chosen enemy.
local function SingleAttack(id, element, description)
	return {
		OnActive = function()
			StartRegisterSkill(id)
			AddSkillSeed("GBSelectEnemy", "", "")
			AddSkillSeed("GBElementAttackSingle", element .. ",1.5", "")
			RegisterSkill()
		end,
		PvP = { Type = "Attack", Element = element, ParamType = "Modifier", Param = 1.5, RequiredSkillPoints = 3, Description = description },
	}
end

ActiveSkills.AS0001 = SingleAttack("AS0001", "Fire", "敵1体に火属性の攻撃")

ActiveSkills.AS0002 = {
	OnActive = function()
		StartRegisterSkill("AS0002")
		AddSkillSeed("GBRestoreLife", "0.3,true", "")
		RegisterSkill()
	end,
	PvP = { Type = "Health", ParamType = "Modifier", Param = 0.3, RequiredSkillPoints = 4, Description = "味方1体のHPを回復する" },
}

ActiveSkills.AS0003 = SingleAttack("AS0003", "Green", "敵1体に木属性の攻撃")

ActiveSkills.AS0004 = {
	OnActive = function()
		StartRegisterSkill("AS0004")
		AddSkillSeed("GBSelectFog", "", "")
		AddSkillSeed("GBRemovePointedFog", "", "")
		RegisterSkill()
	end,
}

PassiveSkills.PS0001 = {
	PvPDescription = "チームの攻撃力が1.1倍になる",
}

-- An enemy's turn ends with GBWaitTurn, which hands the turn back (Enemy.FinishAnimation).
EnemySkills.ES0001 = {
	OnTurn = function()
		StartRegisterSkill("ES0001")
		AddSkillSeed("GBEnemyAttack", "1.0", "")
		AddSkillSeed("GBWaitTurn", "", "")
		RegisterSkill()
	end,
}

Items.IT0001 = {
	Label = "回復薬",
	OnActive = function()
		StartRegisterSkill("IT0001")
		AddSkillSeed("GBPlaySE", "GetItem", "")
		AddSkillSeed("GBWaitTime", "0.5", "")
		AddSkillSeed("GBRunLuaScript", "Flag.usedPotionCount = (Flag.usedPotionCount or 0) + 1", "")
		RegisterSkill()
	end,
	OnFinish = function()
		Flag.lastUsedItem = "IT0001"
	end,
}

-- The bomb hits the chosen enemy and those around it.
Items.IT0002 = {
	Label = "爆弾",
	OnActive = function()
		StartRegisterSkill("IT0002")
		AddSkillSeed("GBSelectEnemy", "", "")
		AddSkillSeed("GBElementAttackMultiStatic", "None,30", "")
		RegisterSkill()
	end,
}

-- A locked chest opens with its key (a draw of OpenWithKeyGachaID, paid with the key) or by force (a draw of ForceOpenGachaID).
Items.IT0003 = {
	TitleMessage = "鍵のかかった宝箱",
	BodyMessage = "鍵で開けるか、力づくで開けますか？",
	KeyInventoryID = "IN0031",
	OpenWithKeyGachaID = "chest_key",
	ForceOpenGachaID = "chest_force",
	OnActive = function()
		StartRegisterSkill("IT0003")
		AddSkillSeed("GBOpenLockedTreasureChest", "", "")
		RegisterSkill()
	end,
}
