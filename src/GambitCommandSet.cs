/*
 * GambitManager.AddLuaSkill fills these fields and turns a null param or effectName into an empty
 * string.
 */
using System;

//スキルシード1件分。アクション名(GambitCommandのクラス名)とパラメータ
[Serializable]
public class GambitCommandSet
{
	public string action = String.Empty;
	public string param = String.Empty;
	public string effectName = String.Empty;
}
