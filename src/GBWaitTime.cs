/*
 * Pauses the command chain for the number of seconds read from the parameter, then resumes it.
 */
using UnityEngine;
using System.Collections;

public class GBWaitTime : GambitCommand {

	//待ち時間
	private float time;
	
	//初期化
	public override void InitParams(string paramJson)
	{
		//parsing
		if(float.TryParse(paramJson, out time) == false)
		{
			// On failure TryParse leaves time at 0.
			Debug.LogError("Invalid Value Detected=" + paramJson);
		}

	}
	
	
	/// <summary>
	/// The next command is started from the coroutine after the wait, not here.
	/// </summary>
	public override void  PlayAction()
	{
		//Wait
		StartCoroutine("StartWaitSequence");

	}
	
	
	//シーケンス : 
	IEnumerator StartWaitSequence()
	{
		//カウントスタート。
		yield return new WaitForSeconds(time);
		
		PlayNextCommand();
	}
	

}
