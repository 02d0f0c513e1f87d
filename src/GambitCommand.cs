/*
 * Base component for one step of a skill command chain. Awake caches the GambitPlayer on the same
 * GameObject. Subclasses call PlayNextCommand, CancelGambit or FinishGambit to hand control back
 * to it. Each of these helpers does nothing when no GambitPlayer is found, and GetSkillID then
 * returns an empty string.
 */
using UnityEngine;

//マスターコンポーネント
public class GambitCommand : MonoBehaviour
{

	//リソースのId
	public string id ;

    //呼び出し元のプレイヤー
    protected GambitPlayer player;


	//初期化
	public virtual void InitParams(string paramJson){}
	

    //アクションを実行する。 継承前提
    public virtual void PlayAction()
    {

    }

    //呼び出し元のプレイヤーを登録
    void Awake()
    {
        player = GetComponent<GambitPlayer>();
    }
	
	
	
    //次のコマンドを再生する
    public virtual void PlayNextCommand()
    {
        if (player!= null)
        {
            player.PlayNextCommand();
        }
    }

    //強制中断する
    public void CancelGambit()
    {
        if (player != null)
        {
            player.ResetGambit();
        }
    }


    //完了する
    public void FinishGambit()
    {
        if (player != null)
        {
            player.FinishGambit();
        }
    }

    //スキルIDを取得する
    public string GetSkillID()
    {
        if (player != null)
        {
            return player.SkillID;
        }

        return string.Empty;
    }

	//Msg表示関数 - テスト用
	public virtual void Log()
	{
		Debug.Log("PlayGambitAction");

	}

}
