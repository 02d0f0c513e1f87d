/*
 * Queues Dialogue entries and shows them one at a time in a single instance of the "DialogueView"
 * prefab. Entries come from a resource file, a string or a list of texts. Each OnNextDialogue call
 * shows the next entry's first text and title. When the queue is empty, the call destroys the view
 * and sends the stored message to the callback object. The manager's own GameObject is created by
 * the first GetInstance call and survives scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダイアログを管理する
/// </summary>
public class DialogueManager : MonoBehaviour
{
    private static DialogueManager instance = null;
    public List<string> mLobbyDialogues = new List<string>();
    private Queue<Dialogue> mDialogues = new Queue<Dialogue>();
    /// <summary>
    /// Loaded from resources on first display and then reused.
    /// </summary>
    private GameObject mDialoguePrefab = null;
    /// <summary>
    /// The live view; it is null while no dialogue is shown, and QueueDialogues checks this before
    /// showing.
    /// </summary>
    private GameObject mCurrentDialogue = null;
    /// <summary>
    /// Message name sent to mCallbackObject once the last dialogue closes.
    /// </summary>
    string mCallbackFunction = "";

    ///<summary>
    /// 中継役になるコールバック先のオブジェクト
    ///</summary>
    private GameObject mCallbackObject = null;

    /// <summary>
    /// シーンレベルに一つ置かれているダイアログ管理クラスを返す
    /// </summary>
    public static DialogueManager GetInstance()
    {
        // The Unity object check also treats a destroyed manager as missing, so a new one is made.
        if( ! instance)
        {
            instance       = new GameObject( "DialogueManager" ).AddComponent<DialogueManager>();

			DontDestroyOnLoad(instance);
			instance.hideFlags = HideFlags.DontSave;
	        // Yellow and then red highlight colors are registered only when the manager is
	        // created.
	        SysFont.AddHighlightedColor(new Color(1.0f, 1.0f, 0.0f, 1.0f));
	        SysFont.AddHighlightedColor(new Color(1.0f, 0.0f, 0.0f, 1.0f));
         }
        return instance;
    }

	public void ForceRecreateLUA()
	{
		StartCoroutine ("ForceReload");
	}
	
	/// <summary>
	/// Waits one second before reloading the main Lua script.
	/// </summary>
	IEnumerator ForceReload()
	{
		yield return new WaitForSeconds(1.0f);
		PLLuaManager.GetInstance().LoadMainLua();	
	}
	
    ///<summary>
    ///ダイアログファイルを開き、読み込まれている情報をキューに入力する。
    ///</summary>
    /// <param name="inTextFilename">テキストファイルのリソースパス</param>
    /// <remarks>
    /// 改行文字区切り単位でダイアログを分割する。
    /// 読み込む文字列は以下の順。
    /// テクスチャ名       - 左右にプレイヤーのスプライトを表示したい場合はここに記述。
    /// 向き               - ウィンドウが表示される画面の四隅のうちどこに表示するか。
    ///                    - 左上、右上、左下、右下の順番で 0、1、2、3 を記入する。
    /// タイトル           - ウィンドウの上部に表示する文字情報。
    /// </remarks>
    public void OpenDialogueFile( string inTextFilename , bool inbOpenImmediately = true )
    {
    	TextAsset textAsset = FileUtility.LoadResource(inTextFilename) as TextAsset;
        // Entries are separated by blank lines; each entry needs at least four tab-separated
        // fields: texture, orientation, header, text. "face\t3\tHi\tHello" queues texture "face",
        // header "Hi" and text "Hello".
        string[] separators       = { "\n\n" };
        string[] lineAry          = textAsset.text.Split( separators , System.StringSplitOptions.None );
        for( int i = 0 ; i < lineAry.Length ; ++ i )
        {
            string   line             = lineAry [i];
            string[] separateCharaAry = line.Split( "\t"[0] );
            QueueDialogue( separateCharaAry [0] , separateCharaAry [1] , separateCharaAry [2] , separateCharaAry [3] );
        }

		// Opening immediately shows the first queued entry, or replaces the text in a view that is
		// already open.
		if(inbOpenImmediately)
        		OnNextDialogue();
    }
	
	/// <summary>
	/// Reads the same blank-line and tab format as OpenDialogueFile from a string; no JSON parsing
	/// takes place.
	/// </summary>
	public void OpenJSONString( string inJSONString , bool inbOpenImmediately = true )
    {
        string[] separators       = { "\n\n" };
        string[] lineAry          = inJSONString.Split( separators , System.StringSplitOptions.None );
        for( int i = 0 ; i < lineAry.Length ; ++ i )
        {
            string   line             = lineAry [i];
            string[] separateCharaAry = line.Split( "\t"[0] );
            QueueDialogue( separateCharaAry [0] , separateCharaAry [1] , separateCharaAry [2] , separateCharaAry [3] );
        }

		if(inbOpenImmediately)
        		OnNextDialogue();
    }

    /// <summary>
    /// ダイアログを表示するよう設定する
    /// </summary>
    /// <param name="inTexture">画像</param>
    /// <param name="inOrientation">表示する座標の指定</param>
    /// <param name="inHeader">題名</param>
    /// <param name="inbShowImmediately">表示するかどうか</param>
    public void QueueDialogues( string inTexture = "" , string inOrientation = "3" , string inHeader = "" , bool inbShowImmediately = false , List<string> inTexts = null )
    {
        Dialogue newDialogue    = new Dialogue();
        newDialogue.mLeftTexture = inTexture;
        // inTexts must not be null; all its texts go into one entry, but only the first is
        // displayed.
        for( int index = 0 ; index < inTexts.Count ; index ++ )
        {
            newDialogue.mTexts.Add( inTexts[ index ] );
        }
        newDialogue.mTitle      = inHeader;
        mDialogues.Enqueue( newDialogue );
        // Shows the entry right away only if no dialogue view is open.
        if( inbShowImmediately && mCurrentDialogue == null )
        {
            OnNextDialogue();
        }
    }

    /// <summary>
    /// Only enqueues; a call to OnNextDialogue is needed to display it.
    /// </summary>
    public void QueueDialogue( string inTexture = "" , string inOrientation = "3" , string inHeader = "" , string inText = "" )
    {
        Dialogue newDialogue    = new Dialogue();
        newDialogue.mLeftTexture = inTexture;
        newDialogue.mTexts.Add( inText );
        newDialogue.mTitle      = inHeader;
        mDialogues.Enqueue( newDialogue );
    }

    public void ClearQueue()
    {
        // Leaves any open view in place; the next OnNextDialogue will close it.
        mDialogues.Clear();
    }

	
	public void OnNextDialogue( )
	{
        if( mDialogues.Count > 0 )
        {
			Dialogue currentDialogue = mDialogues.Dequeue();
            if( mDialoguePrefab == null )
            {
                mDialoguePrefab = FileUtility.LoadResource("DialogueView") as GameObject;
            }
            if( mCurrentDialogue == null )
            {
                mCurrentDialogue = Object.Instantiate( mDialoguePrefab ) as GameObject;
            }
            // This child path must exist in the prefab, or the Find calls below fail.
            GameObject         dialogueGroup   = mCurrentDialogue.transform.Find( "Camera/Anchor/DialogueGroup/BoxGroup" ).gameObject;
            dialogueGroup.transform.Find( "LabelText" ).GetComponent<UISysFontLabel>().Text = currentDialogue.mTexts[ 0 ];
            dialogueGroup.transform.Find( "TitleText" ).GetComponent<UISysFontLabel>().Text = currentDialogue.mTitle;
        }
        else
        {
            // The callback object is cleared after sending, so the message fires once per close.
            if( mCurrentDialogue != null )
            {
                Object.Destroy( mCurrentDialogue );
                mCurrentDialogue = null;
                if( mCallbackObject != null )
                {
                    mCallbackObject.SendMessage( mCallbackFunction );
                    mCallbackObject = null;
                }
            }
        }
    }
}
