using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダイアログの内容を定義するクラス
/// </summary>
public class Dialogue
{
    /// <summary>
    /// タイトル
    /// </summary>
    public string mTitle = "";

    /// <summary>
    /// 本文
    /// </summary>
    /// <remarks>
    /// リストの次要素である場合、「▼」を表示する。
    /// </remarks>
    public List<string> mTexts = new List<string>();


    /// <summary>
    /// 左側ダイアログ用テクスチャ
    /// </summary>
    public string mLeftTexture = "";

    /// <summary>
    /// 右側ダイアログ用テクスチャ
    /// </summary>
    public string mRightTexture = "";

    /// <summary>
    /// 下にいるか
    /// </summary>
    public bool mbIsBottom = true;

	/// <summary>
	/// 背景の暗幕を出すか
	/// </summary>
	public bool mbShowBackground = true;
	
    /// <summary>
    /// 選択肢のテキスト
    /// </summary>
    public List<string> mChoiceTexts = new List<string>();


    /// <summary>
    /// 選択肢選択時にLUAに返すコールバックの関数名を入れておく。
    /// </summary>
    public string mLUAChoiceCallback = null;
}
