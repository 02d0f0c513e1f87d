/*
 * Plain passive skill record; SkillManager maps client_class to a skill type and parameter1 to
 * parameter3 to parameters.
 */
using UnityEngine;

public class PassiveSkillJSONContainer {
	public string id;
	public string name;
	public string description;
	public string client_class;
	public string parameter1;
	public string parameter2;
	public string parameter3;
	public string effect;
	public string icon;
	public string icon_text;
}
