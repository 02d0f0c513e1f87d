/*
 * Plain record of one enemy skill definition, which SkillManager keys by id.
 */
using UnityEngine;

public class EnemySkillJSONContainer
{
	public string id;
	public string name;
	public string description;
	public string client_class;
	public string parameter1;
	public string parameter2;
	public string parameter3;
	public string effect;

}
