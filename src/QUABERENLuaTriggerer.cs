/*
 * Reports enabling and disabling of this object to Lua as events whose argument is its name
 * wrapped in double quotes.
 */
using UnityEngine;

public class QUABERENLuaTriggerer : MonoBehaviour
{
	void OnEnable()
	{
		PLLuaManager.GetInstance().RaiseEvent("ObObjectEnabled", "\"" + gameObject.name + "\"");
	}
	
	void OnDisable()
	{
		PLLuaManager.GetInstance().RaiseEvent("ObObjectDisabled", "\"" + gameObject.name + "\"");
	}
}
