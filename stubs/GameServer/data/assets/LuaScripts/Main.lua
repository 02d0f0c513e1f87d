-- Main script of the game's Lua side, run by QUABERENLuaManager.InitLuaContext after the saved flags.
VERSION = "1.1"

-- The loading tips (GetRandomTips) are also asked for once this context is up.
require "Tips"

Flag = Flag or {}

App = App or {}
App.currentStateName = "Title"
App.Levels = App.Levels or {}

-- The PvP rules, read in the lobby and in a PvP battle: skill points are counted in fog, the battle ends after maxTurnCount turns, and monsters of the stadium's element get the bonuses.
PvP = {
	fogCostPerSkillPoint = 3,
	initialPlayerSkillPoint = 2,
	initialOpponentSkillPoint = 2,
	maxTurnCount = 30,
	stadiumBuffElement = "Fire",
	stadiumElementHPBonusAmount = 0.1,
	stadiumElementAttackBonusAmount = 0.1,
	stadiumOtherAttackBonusAmount = 0,
}

local stateOfEvent = {
	OnEnterToLobby = "Lobby",
	OnEnterToLevel = "Labyrinth",
}

function callEvent(name, ...)
	if stateOfEvent[name] ~= nil then
		App.currentStateName = stateOfEvent[name]
	end
	-- A run's end keeps its mission counts (OnProgress) before its values are reset.
	if name == "OnExitLabyrinth" then
		ProgressLabyrinthMissions()
	end
	return false
end

function getFullStatePath()
	return ".App." .. App.currentStateName
end

function serializeFlag()
	local lines = { "Flag = Flag or {}" }
	local keys = {}
	for key in pairs(Flag) do
		keys[#keys + 1] = key
	end
	table.sort(keys, function(a, b) return tostring(a) < tostring(b) end)
	for _, key in ipairs(keys) do
		local value = Flag[key]
		if type(value) == "string" then
			lines[#lines + 1] = string.format("Flag[%q] = %q", key, value)
		elseif type(value) == "boolean" or type(value) == "number" then
			lines[#lines + 1] = string.format("Flag[%q] = %s", key, tostring(value))
		end
	end
	return table.concat(lines, "\n")
end

function getNGWord()
	return "admin,運営"
end

function IsRaidAvailable()
	return true
end

function IsBingoAvailable()
	return true
end

function IsNextContinentAvailable(continentID)
	return true
end

-- Labyrinth missions (bingo cells and labyrinth missions): OnGetValue is the mission's count so far, OnCheck whether it reaches
-- the mission's "count" parameter, OnProgress keeps the run's count in Flag when the run ends (before the run's values are reset).
App.LabyrinthMissions = App.LabyrinthMissions or {}

App.LabyrinthMissions.BreakFog = {
	OnGetValue = function(missionID)
		return (Flag["BreakFog:" .. missionID] or 0) + (GetLabyrinthMissionValueFromGame("BrokenFogCount") or 0)
	end,
	OnCheck = function(missionID)
		local params = GetLabyrinthMissionParams(missionID)
		return params ~= nil and App.LabyrinthMissions.BreakFog.OnGetValue(missionID) >= params.count
	end,
	OnProgress = function(missionID)
		Flag["BreakFog:" .. missionID] = App.LabyrinthMissions.BreakFog.OnGetValue(missionID)
	end,
}
