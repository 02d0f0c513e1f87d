-- Battle tables of the game's Lua side, loaded with `require "Battle"` before a labyrinth and after each asset update.
ActiveSkills = ActiveSkills or {}
PassiveSkills = PassiveSkills or {}
EnemySkills = EnemySkills or {}
Items = Items or {}
