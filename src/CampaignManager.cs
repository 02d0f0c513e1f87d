/*
 * Lazily created singleton that sends campaign network requests and keeps the invite data from the
 * last parsed invite-code response. Each request method sends through the network manager with two
 * handlers. The success handler parses the response into fields before calling success, and the
 * failure handler only calls cancel. The read-only properties expose those fields, which stay null
 * or zero until a create-invite response has been parsed.
 */
using UnityEngine;
using System;
using LitJson;

public class CampaignManager
{
    private static CampaignManager instance = null;
    public static CampaignManager GetInstance()
    {
        if (instance == null) {
            instance = new CampaignManager();
        }
        return instance;
    }

    private string mInviteCode;
    private int mInviteCount;
    private string mInviteURL;
    private string mTitle;
    private string mBody;
    private string mImageURL;

    public string inviteCode
    {
        get { return mInviteCode; }
    }
    public int inviteCount
    {
        get { return mInviteCount; }
    }
    public string inviteURL
    {
        get { return mInviteURL; }
    }
    public string inviteMessageTitle
    {
        get { return mTitle; }
    }
    public string inviteMessageBody
    {
        get { return mBody; }
    }
    public string inviteImageURL
    {
        get { return mImageURL; }
    }

    /// <summary>
    /// On success the response passes through SetRegisterCheck before success runs; on failure only
    /// cancel runs and the response goes unused.
    /// </summary>
    public void RegisterCheckRequest(string inCampaignID, string inCampaignSerial, Action success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.CampaignRegisterCheck(inCampaignID, inCampaignSerial);
        request.Send(
            response => { 
                SetRegisterCheck(response);
                success();
                return;
            },
            response => {
                cancel();
                return;
            },
            null
        );
    }

    public void CreateInviteCodeRequest(string incampaignID, Action success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.CampaignCreateInviteCode(incampaignID);
        request.Send(
            response =>
            {
                SetCampaignInviteCreate(response);
                success();
                return;
            },
            response =>
            {
                cancel();
                return;
            },
            null
        );
    }

    private void SetCampaignInviteCreate(NetworkResponse response)
    {
        JsonData jsonData = JsonMapper.ToObject(response.result);

        // A missing key or wrong type ends parsing silently. Fields set before the failing key
        // keep their new values, and later fields keep their old ones. Errors from ToObject occur
        // before the try and are not caught here.
        try
        {
            mInviteCode = (string)jsonData["invite_code"];
            mInviteCount = (int)jsonData["invite_count"];
            mInviteURL = (string)jsonData["invite_url"];

            // Appends the URL-escaped code as a query parameter, choosing the separator by whether
            // a query already exists: "/invite" with code AB becomes "/invite?code=AB", and
            // "/i?x=1" becomes "/i?x=1&code=AB".
            mInviteURL = mInviteURL + (mInviteURL.IndexOf("?") < 0 ? "?" : "&") + "code=" + WWW.EscapeURL(mInviteCode);
            mTitle = (string)jsonData["title"];
            mBody = (string)jsonData["body"];
            mImageURL = (string)jsonData["image_url"];
        }
        catch
        {
        }
    }

    private void SetRegisterCheck(NetworkResponse response)
    {
    }
}
