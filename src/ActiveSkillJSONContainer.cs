/*
 * Plain record of one active skill definition, stored by id in SkillManager.
 */
using UnityEngine;

public class ActiveSkillJSONContainer
{
	public string id;
	public string name;
	public string description;
	public int base_required_point;
	public int min_level_point;
	public int max_level;
	public string target_type;
}
