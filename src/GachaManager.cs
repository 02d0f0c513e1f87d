/*
 * Builds the gacha web view address and draws a gacha on the server, refreshing the player profile
 * before it reports the drawn content. A draw passes the content and a result type to success.
 * Status 400 or 401 shows a fixed alert and cancels; other failures offer a retry through the
 * shared network error alert.
 */
using System;

using UnityEngine;
using LitJson;

public class GachaManager
{
    public GachaManager()
    {

    }

    private static GachaManager instance = null;

    public static GachaManager GetInstance()
    {
        if (instance == null)
            instance = new GachaManager();
        return instance;
    }


    // ガチャウェブビューのURLを取得
    public static string GetGachaWebViewURL(bool isForTutorial = false)
    {
        // The tutorial uses a local HTML file under the contents folder; otherwise the address
        // comes from NetworkRequest.GenerateUrl for the gacha view path.
        if (isForTutorial)
        {
            return FileUtility.URLFromFilePath(FileUtility.contentsFolder + "TutorialGacha/gacha/tutorial.html");
        }
        else
        {
            return NetworkRequest.GenerateUrl("/gacha/view", "html", false);
        }
    }

    public void DrawGachaRequest(System.Action<ContentJSON, GachaResultType> success, System.Action cancel, string gachaID, int count)
    {
        NetworkRequest request = PLNetworkManager.Instance.DrawGacha(gachaID, count);
      request.Send((response) =>
            {
        LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
        ContentJSON content = LitJson.JsonMapper.ToObject<ContentJSON>(json["content"].ToJson());
        // The type is RARE unless the response has a non-null gachaType equal to "friend_point",
        // which gives NORMAL.
        GachaResultType resultType = GachaResultType.RARE;
        if(json.Keys.Contains("gachaType")&&json["gachaType"] != null&&(string)json["gachaType"] == "friend_point")resultType = GachaResultType.NORMAL;
            
        // Success is called only after the profile update completes, so profile data read inside
        // success has already been refreshed after the draw.
        ProfileManager.GetInstance().UpdateProfile(()=>
                               {					
            success(content, resultType);				
        });
        
    },(response)=>
                 {

        // Statuses 400 and 401 get a single alert with no retry; closing it plays the MenuConfirm
        // sound when an AudioManager exists, then calls cancel.
        if (response.meta.status == 400 || response.meta.status == 401) {

          ABGAlertView.Show("賢者の石が足りません。", response.error, "OK", () => {

            if (AudioManager.GetInstance() != null) {

              AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);

            }

            if (cancel != null) {

              cancel();

            }

          }, true, 0);

        } else {

          PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:028", response.error, () => {

            RetryDrawGachaRequest(success, cancel, gachaID, count);

          }, () => {

            if (cancel != null) {

              cancel();

            }

          });

        }
        
      });	
        
    }
    
    
    private void RetryDrawGachaRequest(System.Action<ContentJSON, GachaResultType> success, System.Action cancel, string gachaID, int count)
    {
        DrawGachaRequest (success, cancel, gachaID, count);
    }

}
