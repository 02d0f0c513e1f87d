-- Battle tables of the game's Lua side, loaded with `require "Battle"` before a labyrinth and after each asset update.
ActiveSkills = ActiveSkills or {}
PassiveSkills = PassiveSkills or {}
EnemySkills = EnemySkills or {}
Items = Items or {}

-- An item's OnActive registers the commands (GambitCommand classes and their parameters) that GambitPlayer plays when the item is used; OnFinish runs after the last one.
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
