/*
 * Serializable pairing of a skill ID, empty by default, with its list of test command sets.
 */
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using System;


//スキルシードの集合体クラス
[Serializable]
public class SkillSeedArray
{
	public string skillID = String.Empty;
    public List<GambitTestCommandSet> skillseedArray = new List<GambitTestCommandSet>();


}
