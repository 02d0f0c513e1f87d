/*
 * Builds a scenario, which is a list of dialog steps, and plays it through a DialogUIController
 * one step at a time. Callers call BeginScenario, add steps with AddScenario, then call
 * EndScenario, which shows the dialog and starts playback. Message steps are split on inline brace
 * tags such as {W=1} into separate message and action steps. Each step runs through
 * dialogUI.DoAction, and the UI's finish or tap callback moves on to the next step. After the last
 * step the dialog hides unless ContinueScenario was called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class DialogController : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake. A later duplicate exits the scenario running on this instance and
	/// then destroys itself.
	/// </summary>
	public static DialogController sharedInstance;
	
	/// <summary>
	/// Invoked once after the dialog finishes hiding, then cleared, so it has to be set again for
	/// each dialog.
	/// </summary>
	public System.Action didFinishDialogDelegate;
	
	[SerializeField]
	private DialogUIController dialogUI;
	
	public GameObject gameEventReceiver;
	
	/// <summary>
	/// Index of the step being played, or -1 before the first step.
	/// </summary>
	private int currentScenarioIndex;
	/// <summary>
	/// Reset by BeginScenario and set by ContinueScenario. When true, reaching the end of the
	/// scenario or skipping it leaves the dialog open.
	/// </summary>
	private bool keepsDialog;
	
	public bool showsSkipButton;
	
	private List<DialogScenarioElement> scenario = new List<DialogScenarioElement>();
	/// <summary>
	/// Extremes of the MB reading shown in OnGUI since start or the last RESET. They start at
	/// opposite limits so the first reading sets both.
	/// </summary>
	static long maxMemory = long.MinValue;
	static long minMemory = long.MaxValue;
	
	private void Awake()
	{
		if (sharedInstance != null) 
		{
			sharedInstance.ExitScenario();
			Destroy(gameObject);
			return;
		}

		sharedInstance = this;
		
		dialogUI.didCallGameEventDelegate = CallGameEvent;
		
		DontDestroyOnLoad(gameObject);
	}
	
	private void OnGUI()
	{
		if(showsSkipButton)
		{
			if(GUI.Button(new Rect(4,4,64,32),">>SKIP"))
			{
				StartCoroutine(SkipScenario());
			}
			
			// Integer division of bytes by 1,000,000, so 52,400,000 bytes shows as 52 MB.
			long val = System.GC.GetTotalMemory(false) / (1000*1000);
			maxMemory = (long)Mathf.Max(maxMemory,val);
			minMemory = (long)Mathf.Min(minMemory,val);
			GUI.Box(new Rect(72,8,240,24),string.Format("Total Memory: {0:#,0} MB ({1:#,0} - {2:#,0} MB)",val,minMemory,maxMemory));
			if(GUI.Button(new Rect(316,8,64,24),"RESET"))
			{
				maxMemory = minMemory = val;
			}
		}
	}
	
	public static DialogController GetInstance()
	{
		if (sharedInstance == null) 
		{
			// Fallback when no Awake has run yet: looks up a scene object named
			// "DialogController".
			sharedInstance = GameObject.Find("DialogController").GetComponent<DialogController>();
		}
		return sharedInstance;
	}
	
	public void BeginScenario(bool isUnskippable = false)
	{
		ClearScenario();
		keepsDialog = false;
		this.isUnskippable = isUnskippable;
	}
	
	public void EndScenario()
	{
		ShowDialog();
	}

	private Dictionary<string, string> CreateArgumentsDictionary(string[] arguments)
	{
		Dictionary<string, string> argumentsDictionary = new Dictionary<string, string>();
		// Items are read as key, value pairs: {"time","1","x"} gives time=1. An unpaired last item
		// is dropped, and a repeated key keeps its last value.
		for(int i=0;i<arguments.Length/2;i++)
		{
			argumentsDictionary[arguments[i*2]] = arguments[i*2+1];
		}
		return argumentsDictionary;
	}

	private void AddScenarioInline(string action, string argumentsString)
	{
		string[] arguments = new string[0];
		if (!string.IsNullOrEmpty(argumentsString))
		{
			arguments = argumentsString.Split(',');
		}
		if (action == "T")
		{
			AddScenario("WaitForTap");
		}
		else if(action == "Color" && arguments != null && arguments.Length >= 1)
		{
			// Color tags become marker text passed to the UI: {Color=red} adds "*red:" and
			// {/Color} adds "*". Both skip inline parsing and don't wait for a tap.
			AddScenario("AddMessage", CreateArgumentsDictionary(new string[]{"message", "*"+arguments[0]+":", "waitForTap", "0"}), true);
		}
		else if(action == "/Color")
		{
			AddScenario("AddMessage", CreateArgumentsDictionary(new string[]{"message", "*", "waitForTap", "0"}), true);
		}
		else if(action == "Speed" && arguments != null && arguments.Length >= 1)
		{
			AddScenario("SetMessageSpeed", "speed", arguments[0]);
		}
		else if (action == "Clear")
		{
			AddScenario("ClearMessage");
		}
		else if (action == "Shout" && arguments != null && arguments.Length >= 1)
		{
			AddScenario("ShoutMessage", "message", arguments[0]);
		}
		else if (action == "W" && arguments != null && arguments.Length >= 1)
		{
			AddScenario("Wait", "time", arguments[0]);
		}
		else if (action == "Face" && arguments != null && arguments.Length >= 5)
		{
			string character = arguments[0];
			string where = (arguments[1] == "left") ? "LeftCharacter" : "RightCharacter";
			string time = arguments[4];
			if (arguments[2] == "in")
			{
				if (arguments[3] == "imm")
				{
					AddScenario("Wait", "time", time);
					AddScenario("Show"+where, "name", character, "immediate", "1");
				}
				else if(arguments[3] == "dissolve")
				{
					AddScenario("Show"+where, "name", character, "color", "1,1,1,0", "immediate", "1");
					AddScenario("Set"+where+"Color", "color", "1,1,1,1", "time", time);
				}
				else if(arguments[3] == "fade")
				{
					AddScenario("Show"+where, "name", character, "color", "0,0,0,1");
					AddScenario("Set"+where+"Color", "color", "1,1,1,1", "time", time);
				}
				else if(arguments[3] == "left" || arguments[3] == "right")
				{
					AddScenario("Show"+where, "name", character);
				}
				else if(arguments[3] == "down")
				{
					// Places the character 1136 down on y, then slides it back to 0,0 over the
					// given time. "out" with "down" reverses this.
					AddScenario("Show"+where, "name", character, "offset", "0,-1136", "immediate", "1");
					AddScenario("Set"+where+"Offset", "offset", "0,0", "time", time);
				}
			}
			else if (arguments[2] == "out")
			{
				if (arguments[3] == "imm")
				{
					AddScenario("Wait", "time", time);
					AddScenario("Hide"+where, "immediate", "1");
				}
				else if(arguments[3] == "dissolve")
				{
					AddScenario("Set"+where+"Color", "color", "1,1,1,0", "time", time);
					AddScenario("Hide"+where, "immediate", "1");
				}
				else if(arguments[3] == "fade")
				{
					AddScenario("Set"+where+"Color", "color", "0,0,0,1", "time", time);
					AddScenario("Hide"+where);
				}
				else if(arguments[3] == "left" || arguments[3] == "right")
				{
					AddScenario("Hide"+where);
				}
				else if(arguments[3] == "down")
				{
					AddScenario("Set"+where+"Offset", "offset", "0,-1136", "time", time);
					AddScenario("Hide"+where, "immediate", "1");
				}
			}
			
		}
	}

	private void ParseInlineActions(string action, string message, Dictionary<string, string> arguments)
	{
		// Group 1 is the text before a tag, group 2 the tag name, and group 4 its value after "=".
		Regex re = new Regex("(.*?){(T|/?Color|Speed|Clear|Shout|W|Face)(=([^}]+))?}", RegexOptions.Singleline);
		int pos = 0;
		// The pos == 0 check lets an empty message still add one step with the caller's action.
		while(pos == 0 || pos < message.Length)
		{
			Match m = re.Match(message, pos);
			if(m.Success)
			{
				if (!string.IsNullOrEmpty(m.Groups[1].Value))
				{
					Dictionary<string,string> newArguments = new Dictionary<string, string>(arguments);
					newArguments["message"] = m.Groups[1].Value;
					newArguments["waitForTap"] = "0";
					// For "Hi{W=1}there", "Hi" is added with the caller's action, then Wait
					// time=1, and pos moves to 7. The next search fails, so "there" is added as
					// AddMessage. Only the first chunk keeps an action such as ShowMessage; later
					// chunks append. Text before a tag never waits for a tap, while the final
					// chunk keeps the caller's waitForTap.
					AddScenario(pos == 0 ? action : "AddMessage", newArguments, true);
				}
				AddScenarioInline(m.Groups[2].Value, m.Groups[4].Value);
				pos += m.Length;
			}
			else
			{
				Dictionary<string, string> newArguments = new Dictionary<string, string>(arguments);
				newArguments["message"] = message.Substring(pos);
				AddScenario(pos == 0 ? action : "AddMessage", newArguments, true);
				break;
			}
		}
	}
	
	public void AddScenario(string action, Dictionary<string, string> arguments, bool dontParseInlineActions = false)
	{
		// Passing true, as the inline parser does, stores the step as is, so parsed chunks aren't
		// parsed again.
		if (!dontParseInlineActions && (action == "ShowMessage" || action == "AddMessage" || action == "AddNewLine") && arguments.ContainsKey("message"))
		{
			ParseInlineActions(action, arguments["message"], arguments);
			return;
		}
		scenario.Add(new DialogScenarioElement(action, arguments));
	}

	public void AddScenario(string action, params string[] arguments)
	{
		AddScenario(action, CreateArgumentsDictionary(arguments));
	}
	
	public void AddLuaScenario(string action, string[] arguments)
	{
		AddScenario (action, CreateArgumentsDictionary (arguments));
	}
	
	public void RunLuaScenario(string action, string[] arguments)
	{
		dialogUI.DoAction(action, CreateArgumentsDictionary(arguments));
	}
	
	public void ClearScenario()
	{
		scenario.Clear();
	}
	
	public void ExitScenario()
	{
		HideDialog(animated: false);
		ClearScenario();
	}

	public void ShowDialog()
	{
		TextReplacements.UpdateDictionary();
		
		// UI callbacks are rebound on every show, so a finished action or a tap advances to the
		// next step.
		dialogUI.didFinishActionDelegate = () => {
			DidFinishAction();
		};
		dialogUI.didPressDelegate = () => {
			DidPress();
		};
		dialogUI.didCallGameEventDelegate = CallGameEvent;
		dialogUI.didPressSkipButtonDelegate = () => {
			StartCoroutine(SkipScenario());
		};
		
		if (!isUnskippable)
		{
			dialogUI.ShowSkipButton();
		}
		else
		{
			dialogUI.HideSkipButton();
		}
		
		// Playback starts only once the UI reports the dialog is shown.
		dialogUI.Show(animated: false, didFinishDelegate: () => {
			PlayScenario();
		});
	}

	public void HideDialog(bool animated = true)
	{
		dialogUI.Hide(animated: animated, didFinishDelegate: () => {
			if (didFinishDialogDelegate != null)
			{
				// Run through a zero-delay action rather than called directly, then cleared so it
				// fires only once.
				QUABERENActionDelay.Action(0.0f).Play(didFinishDialogDelegate);
				didFinishDialogDelegate = null;
			}
			if (QUABERENLuaManager.IsInitialized())
			{
				PLLuaManager.GetInstance().RaiseEvent("OnDialogClosed");
			}
		});
	}
	
	public bool IsDialogHidden()
	{
		return dialogUI.IsHidden();
	}
	
	public void ContinueScenario()
	{
		keepsDialog = true;
	}

	public void PlayScenario()
	{
		currentScenarioIndex = -1;
		PlayNextScenario();
	}

	public void PlayNextScenario()
	{
		// Pre-increment: PlayScenario sets -1 so the first call plays step 0.
		if (++currentScenarioIndex >= scenario.Count)
		{
			if (!keepsDialog)
			{
				HideDialog();
			}
			return;
		}
		
		DialogScenarioElement scenarioElement = scenario[currentScenarioIndex];
		dialogUI.DoAction(scenarioElement.action, scenarioElement.arguments);
	}
	
	public IEnumerator SkipScenario(bool playsRest = true)
	{
		if (playsRest) {
			// Starts after the step now playing and rewrites each remaining step's arguments in
			// place to run immediately, ignore finish and not wait for a tap. One step is sent per
			// frame, and the stored scenario keeps these changes.
			for (currentScenarioIndex++; currentScenarioIndex < scenario.Count; currentScenarioIndex++) {
				DialogScenarioElement scenarioElement = scenario [currentScenarioIndex];
				if (scenarioElement.arguments.ContainsKey ("immediate")) {
					scenarioElement.arguments ["immediate"] = "1";
				} else {
					scenarioElement.arguments.Add ("immediate", "1");
				}
				if (scenarioElement.arguments.ContainsKey ("ignoreFinish")) {
					scenarioElement.arguments ["ignoreFinish"] = "1";
				} else {
					scenarioElement.arguments.Add ("ignoreFinish", "1");
				}
				if (scenarioElement.arguments.ContainsKey ("waitForTap")) {
					scenarioElement.arguments ["waitForTap"] = "0";
				} else {
					scenarioElement.arguments.Add ("waitForTap", "0");
				}
				dialogUI.DoAction (scenarioElement.action, scenarioElement.arguments);
				yield return new WaitForEndOfFrame ();
			}
		}
		
		// With playsRest false no remaining step is played; the dialog is only hidden, unless
		// keepsDialog is set.
		if (!keepsDialog)
		{
			HideDialog ();
		}
	}
	
	private void DidFinishAction()
	{
		PlayNextScenario();
	}
	
	private void DidPress()
	{
		PlayNextScenario();
	}
	
	public bool IsLastClickedObject(GameObject obj)
	{
		return dialogUI.IsLastClickedObject(obj);
	}
	
	public void CallGameEvent(string eventName, string parameter = null)
	{
		// Does nothing when no receiver is set. DontRequireReceiver avoids an error when no method
		// matches eventName.
		if (gameEventReceiver != null)
		{
			gameEventReceiver.SendMessage(eventName, parameter, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	// Android制御用 バックボタンを押したとき、ダイアログを非表示にしないようにするための処理
	bool isBackButtonAllowed = false;
	bool isUnskippable = false;
	public void AllowBackButton()
	{
		isBackButtonAllowed = true;
	}
	
	public void DisallowBackButton()
	{
		isBackButtonAllowed = false;
	}
	
	public bool IsBackButtonAllowed()
	{
		// The back button is allowed whenever the dialog is hidden, whatever the flag says.
		return IsDialogHidden() || isBackButtonAllowed;
	}
}
