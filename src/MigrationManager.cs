/*
 * Wraps the three server calls of moving user data between devices: fetching a migration ID,
 * setting a migration password for it (MigrateOut), and restoring data with that ID and password
 * (MigrateIn). Each method builds a request from PLNetworkManager, sends it, and reports back only
 * through the success or cancel callback the caller passes in. On any network failure an error
 * alert is shown first, and cancel runs only once the user dismisses it.
 */
using UnityEngine;
using System;
using LitJson;

public class MigrationManager
{
    public MigrationManager()
    {

    }

    /*
     * instance
     */ 
    private static MigrationManager instance = null;
    /// <summary>
    /// Creates one shared instance on first call and returns that same one afterwards.
    /// </summary>
    public static MigrationManager GetInstance()
    {
        if(instance == null)
        {
            instance = new MigrationManager();
        }

        return instance;
    }

    public void GetMigrationID(Action<string> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.GetMigrationIDRequest();
        request.Send((NetworkResponse response) =>
        {
            JsonData json = JsonMapper.ToObject(response.result);
            // The body is parsed as JSON; a reply without "migration_id" counts as a cancel, with
            // no alert shown.
            if (json.Keys.Contains("migration_id"))
            {
                // The cast expects the value to be a JSON string.
                success.Invoke((string)json["migration_id"]);
            }
            else
            {
                cancel.Invoke();
            }
        },
        (NetworkResponse response) =>
        {
            // Cancel runs only from the alert's OK handler, after the confirm sound plays if an
            // AudioManager exists.
            QUABERENAlertView.Show("通信エラー",
                              "移行IDを取得できませんでした。\n" + response.error,
                              "OK",
                              ()=>
                              {
                                  if (AudioManager.GetInstance() != null)
                                  {
                                      AudioManager.GetInstance().PlaySE("MenuConfirm");
                                  }

                                  cancel.Invoke();
                              },
                              true);
        }, null);
    }

    public void MigrateOut(string migrationID, string password, Action success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.MigrateOutRequest(migrationID, password);
        request.Send((NetworkResponse response) =>
        {
            // The response body is ignored; any successful reply counts as the password being set.
            success.Invoke();
        },
        (NetworkResponse response) =>
        {
            QUABERENAlertView.Show("通信エラー",
                              "移行パスワードを設定できませんでした。\n" + response.error,
                              "OK",
                              ()=>
                              {
                                  if (AudioManager.GetInstance() != null)
                                  {
                                      AudioManager.GetInstance().PlaySE("MenuConfirm");
                                  }

                                  cancel.Invoke();
                              },
                              true);
        }, null);        
    }
    
    public void MigrateIn(string migrationID, string password, Action<NetworkResponse> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.MigrateInRequest(migrationID, password);
        request.Send((NetworkResponse response) =>
        {
            // The raw response is passed on unparsed, so reading its contents is left to the
            // caller.
            success.Invoke(response);
        },
        (NetworkResponse response) =>
        {
            // Same alert-then-cancel path as the other methods, with a message for the failed data
            // transfer.
            QUABERENAlertView.Show("通信エラー",
                              "ユーザーデータを移行できませんでした。\n" + response.error,
                              "OK",
                              ()=>
                              {
                                  if (AudioManager.GetInstance() != null)
                                  {
                                      AudioManager.GetInstance().PlaySE("MenuConfirm");
                                  }

                                  cancel.Invoke();
                              },
                              true);
        }, string.Empty);
    }
}
