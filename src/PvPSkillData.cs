/*
 * Describes one active PvP skill and fills it from a gambit player's Lua data. ReadSkillData reads
 * keys prefixed "PvP.", scoped under "ActiveSkills." plus the id when one is given, and stops
 * early leaving defaults when the type is missing or unrecognised. Private helpers turn strings
 * into enums, falling back to None or Static on empty or unparsable text. CalcSkillAttack turns a
 * base attack into the value an Attack skill deals.
 */
using System;
using UnityEngine;

public class PvPSkillData {
	public PvPActiveSkillType skillType_;
	public Element element_;
	public PvPParamType paramType_;
	/// <summary>
	/// These defaults remain when ReadSkillData returns early or is never called.
	/// </summary>
	public float param_ = 1f;
	public int turn_;
	public int range_ = 1;
	public PvPBuffState state_;
	public string buff_ = string.Empty;
	public string description_ = string.Empty;
	public int requiredSkillPoints_ = 1;

	public PvPSkillData() {
	}

	public void ReadSkillData(GambitPlayer gambitPlayer, string skillId = null) {
		if (gambitPlayer == null) {
			return;
		}
		string userDefSkillsPath = string.IsNullOrEmpty(skillId) ? string.Empty : "ActiveSkills." + skillId;

		string skillTypeString = gambitPlayer.GetLuaStringForKey("PvP.Type", userDefSkillsPath);
		skillType_ = StringToActiveSkillType(skillTypeString);
		// An unrecognised non-empty type is logged; both it and a missing type leave every other
		// field at its current value.
		if (skillType_ == PvPActiveSkillType.None && !string.IsNullOrEmpty(skillTypeString)) {
			Debug.LogError("Unkwon skill type[" + skillTypeString + "]");
		}
		if (skillType_ == PvPActiveSkillType.None) {
			return;
		}

		element_ = StringToElementType(gambitPlayer.GetLuaStringForKey("PvP.Element", userDefSkillsPath));
		paramType_ = StringToParamType(gambitPlayer.GetLuaStringForKey("PvP.ParamType", userDefSkillsPath));
		turn_ = gambitPlayer.GetLuaIntForKey("PvP.Turn", userDefSkillsPath, 0);

		state_ = StringToBuffState(gambitPlayer.GetLuaStringForKey("PvP.State", userDefSkillsPath));
		// A missing Param reads as 0 here, unlike the field's default of 1.
		param_ = gambitPlayer.GetLuaFloatForKey("PvP.Param", userDefSkillsPath, 0f);
		range_ = gambitPlayer.GetLuaIntForKey("PvP.Range", userDefSkillsPath, 1);
		requiredSkillPoints_ = gambitPlayer.GetLuaIntForKey("PvP.RequiredSkillPoints", userDefSkillsPath, 1);
		buff_ = gambitPlayer.GetLuaStringForKey("PvP.Buff", userDefSkillsPath);
		description_ = gambitPlayer.GetLuaStringForKey("PvP.Description", userDefSkillsPath);
	}

	private static PvPActiveSkillType StringToActiveSkillType(string inString) {
		if (string.IsNullOrEmpty(inString)) {
			return PvPActiveSkillType.None;
		}

		PvPActiveSkillType result = PvPActiveSkillType.None;
		try {
			// Enum.Parse here is case-sensitive and also accepts numeric strings; any failure is
			// swallowed and leaves None.
			result = (PvPActiveSkillType)Enum.Parse(typeof(PvPActiveSkillType), inString);
		} catch {
		}
		return result;
	}

	private static Element StringToElementType(string inString) {
		return (string.IsNullOrEmpty(inString)) ? Element.None : MonsterManager.GetElementTypeFromString(inString);
	}

	private static PvPParamType StringToParamType(string inString) {
		if (string.IsNullOrEmpty(inString)) {
			return PvPParamType.Static;
		}

		PvPParamType result = PvPParamType.Static;
		try {
			// Any parse failure falls back to Static.
			result = (PvPParamType)Enum.Parse(typeof(PvPParamType), inString);
		} catch {
		}
		return result;
	}

	private static PvPBuffState StringToBuffState(string inString) {
		if (string.IsNullOrEmpty(inString)) {
			return PvPBuffState.None;
		}
		PvPBuffState result = PvPBuffState.None;
		try {
			result = (PvPBuffState)Enum.Parse(typeof(PvPBuffState), inString);
		} catch {
		}
		return result;
	}

	private static int StringToInt(string inString) {
		// int.Parse throws on non-numeric text; only empty or null gives 0.
		return (string.IsNullOrEmpty(inString)) ? 0 : int.Parse(inString);
	}

	private static float StringToFloat(string inString) {
		return (string.IsNullOrEmpty(inString)) ? 0f : float.Parse(inString);
	}

	public float CalcSkillAttack(float attack) {
		// Only Attack skills change the value: Static replaces it with param_, Modifier
		// multiplies, e.g. 120 × 1.5 = 180; other types return the input unchanged.
		if (skillType_ == PvPActiveSkillType.Attack) {
			if (paramType_ == PvPParamType.Static) {
				attack = param_;
			} else if (paramType_ == PvPParamType.Modifier) {
				attack *= param_;
			}
		}
		return attack;
	}
}
