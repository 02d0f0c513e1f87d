/*
 * Serializable holder for the ordered list of command sets that make up a skill.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GambitSkill
{
    public List<GambitCommandSet> skillSeedList = new List<GambitCommandSet>();
}
