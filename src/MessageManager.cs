/*
 * Caches the player's message ids, unread ids and fetched messages in one shared instance.
 * UpdateMessageIdsRequest must run first: it clears every cache and loads both id lists, and every
 * index-based method looks ids up in the full list it fills. Message bodies are fetched on demand,
 * singly or as a queued batch for a page, and stored by id so later calls reuse them. Read and
 * delete requests update cached messages from "/message/show" updates or by marking them trashed,
 * and each failed request shows an alert whose retry repeats the same call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class MessageManager
{
    /*
     * definition
     */ 
    private List<string> mMessageIds = new List<string>();
    /// <summary>
    /// Filled only by UpdateMessageIdsRequest; read requests do not remove ids from it, so the
    /// unread count changes only on the next id update.
    /// </summary>
    private List<string> mUnreadMessageIds = new List<string>();
    /// <summary>
    /// Fetched messages keyed by id; entries stay until the next UpdateMessageIdsRequest clears
    /// them.
    /// </summary>
    private Dictionary<string, Message> mMessages = new Dictionary<string, Message>();

    public MessageManager()
    {

    }

    /*
     * instance
     */ 
    private static MessageManager instance = null;
    public static MessageManager GetInstance()
    {
        if(instance == null)
        {
            instance = new MessageManager();
        }

        return instance;
    }

    /*
     * message ids
     */
    public void UpdateMessageIdsRequest(Action success, Action cancel)
    {
        // Cleared before sending, so while the request is in flight every count reads 0 and every
        // lookup misses.
        this.mMessages.Clear();
        this.mMessageIds.Clear();
        this.mUnreadMessageIds.Clear();

        NetworkRequest request = PLNetworkManager.Instance.ShowMessageIds();
        request.Send((NetworkResponse response) =>
        {
            this.SetMessageIds(response);
            success.Invoke();
        },
        (NetworkResponse response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:034", response.error,
                                () => { this.RetryMessageIds(success, cancel); },
                                () => { if (cancel != null) { cancel.Invoke(); } }
                                );
        }, null);
    }

    /// <summary>
    /// Ids are appended in server order, so list positions are the indexes the other methods take;
    /// a missing or null key leaves that list empty.
    /// </summary>
    private void SetMessageIds(NetworkResponse response)
    {
        JsonData json = JsonMapper.ToObject(response.result);

        if (json.Keys.Contains("ids") && json["ids"] != null)
        {
            string[] ids = JsonMapper.ToObject<string[]>(json["ids"].ToJson());
            foreach (string id in ids)
            {
                this.mMessageIds.Add(id);
            }
        }

        if (json.Keys.Contains("unread_ids") && json["unread_ids"] != null)
        {
            string[] unreadIds = JsonMapper.ToObject<string[]>(json["unread_ids"].ToJson());
            foreach(string id in unreadIds)
            {
                this.mUnreadMessageIds.Add(id);
            }
        }
    }

    // retry
    private void RetryMessageIds(Action success, Action cancel)
    {
        // Retries the whole update, which clears the caches again before resending.
        this.UpdateMessageIdsRequest(success, cancel);
    }

    /*
     * get message count
     */ 
    public int GetMessageCount()
    {
        return mMessageIds.Count;
    }

    // get unread message count
    public int GetUnreadMessageCount()
    {
        return mUnreadMessageIds.Count;
    }

    /*
     * show message
     */ 
    public void ShowMessageRequest(int index, Action<Message> success, Action cancel)
    {
        // Both guards log and call cancel instead of success, so callers must handle cancel for an
        // empty list or an index past the end.
        if (this.GetMessageCount() == 0)
        {
            Debug.LogError("MessageManager ShowMessageRequest fatal error. mMessageIds.Count == 0");

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        if (index >= this.GetMessageCount())
        {
            Debug.LogError("MessageManager ShowMessageRequest fatal error. mMessageIds.Count <= " + index);

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        string messageID = this.mMessageIds[index];
        // A cached message is returned at once with no request.
        if (mMessages.ContainsKey(messageID))
        {
            success.Invoke(this.mMessages[messageID]);
            return;
        }

        NetworkRequest request = PLNetworkManager.Instance.ShowMessage(this.mMessageIds[index]);
        request.Send((NetworkResponse response) =>
        {
            // success then looks the message up by messageID, which needs the stored message's id
            // to equal the requested id.
            this.SetMessage(request.response);
            success.Invoke(this.mMessages[messageID]);
        },
        (NetworkResponse response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:035", response.error,
                                () => { this.RetryShowMessageRequest(index, success, cancel); },
                                () => { if (cancel != null) { cancel.Invoke(); } }
                                );
        }, null);
    }

    /// <summary>
    /// A result without "message" stores nothing; an existing entry with the same id is replaced.
    /// </summary>
    private void SetMessage(NetworkResponse response)
    {
        JsonData json = JsonMapper.ToObject(response.result);
        if (json.Keys.Contains("message") == false)
        {
            return;
        }

        MessageJSONContainer messageJSON = JsonMapper.ToObject<MessageJSONContainer>(json["message"].ToJson());
        Message message = new Message(messageJSON);
        if (this.mMessages.ContainsKey(message.id))
        {
            this.mMessages[message.id] = message;
        }
        else
        {
            this.mMessages.Add(message.id, message);
        }
    }

    // get message
    public Message GetMessage(int index)
    {
        // Never sends a request; returns null for an index out of range or a message not yet
        // fetched.
        if (index >= 0 && index < this.GetMessageCount())
        {
            string messageID = this.mMessageIds[index];
            if (this.mMessages.ContainsKey(messageID))
            {
                return this.mMessages[messageID];
            }
        }

        return null;
    }

    // retry
    private void RetryShowMessageRequest(int index, Action<Message> success, Action cancel)
    {
        this.ShowMessageRequest(index, success, cancel);
    }

    /*
     * show message list
     */ 
    public void ShowMessageListRequest(int start, int count, Action<Message[]> success, Action cancel)
    {
        this.ShowMessageListRequest(false, start, count, success, cancel);
    }

    /// <summary>
    /// The page covers indexes start to start+count-1, cut at the list length, and requests only
    /// messages not yet cached. Example: 25 ids, start 20, count 10 fetches at most ids 20 to 24.
    /// An empty list calls cancel without logging; a start past the end logs and calls cancel.
    /// </summary>
    public void ShowMessageListRequest(bool isUnreadMessagesOnly, int start, int count, Action<Message[]> success, Action cancel)
    {
        int totalMessageCount = isUnreadMessagesOnly ? this.GetUnreadMessageCount() : this.GetMessageCount();
        List<string> messageIds = isUnreadMessagesOnly ? this.mUnreadMessageIds : this.mMessageIds;

        if (totalMessageCount == 0)
        {
            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        if (start >= totalMessageCount)
        {
            Debug.LogError("MessageManager ShowMessageListRequest fatal error. mMessageIds.Count <= " + start);

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        List<NetworkRequest> requestList = new List<NetworkRequest>();
        for (int count2 = start; count2 < start + count; count2++)
        {
            if (count2 < totalMessageCount)
            {
                string messageID = messageIds[count2];
                if (!mMessages.ContainsKey(messageID))
                {					
                    NetworkRequest request = PLNetworkManager.Instance.ShowMessage(messageID);
                    requestList.Add(request);
                }
            }
        }

        if (requestList.Count == 0)
        {
            success.Invoke(this.CreateMessageArray(isUnreadMessagesOnly, start, count));
        }
        else
        {
            // Each queued response is stored as it arrives; the page array is built only in the
            // completion callback, after all of them.
            PLNetworkManager.Instance.SendNetworkRequestQueue(requestList,
                                                              (NetworkResponse response) =>
                                                              {
                                                                  this.SetMessage(response);
                                                              },
                                                              () =>
                                                              {
                                                                  success.Invoke(this.CreateMessageArray(isUnreadMessagesOnly, start, count));
                                                              },
                                                              cancel);
        }
    }

    private Message[] CreateMessageArray(int start, int count)
    {
        return this.CreateMessageArray(false, start, count);
    }

    /// <summary>
    /// Ids whose message is not cached are skipped, so the array can be shorter than count.
    /// Example: a five-id page where one message was never stored returns four messages.
    /// </summary>
    private Message[] CreateMessageArray(bool isUnreadMessagesOnly, int start, int count)
    {
        int totalMessageCount = isUnreadMessagesOnly ? this.GetUnreadMessageCount() : this.GetMessageCount();
        List<string> messageIds = isUnreadMessagesOnly ? this.mUnreadMessageIds : this.mMessageIds;

        List<Message> messageList = new List<Message>();
        for (int count2 = start; count2 < start + count; count2++)
        {
            if (count2 < totalMessageCount)
            {
                string messageID = messageIds[count2];
                if (this.mMessages.ContainsKey(messageID))
                {
                    messageList.Add(this.mMessages[messageID]);
                }
            }
        }

        return messageList.ToArray();
    }

    /*
     * read message
     */
    public void ReadMessageRequest(int index, Action<ContentJSON, List<int>> success, Action cancel)
    {
        // Guards like ShowMessageRequest's, then delegates by id.
        if (this.GetMessageCount() == 0)
        {
            Debug.LogError("MessageManager ReadMessageRequest fatal error. mMessageIds.Count == 0");

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        if (index >= this.GetMessageCount())
        {
            Debug.LogError("MessageManager ReadMessageRequest fatal error. mMessageIds.Count <= " + index);

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        string messageID = this.mMessageIds[index];
        this.ReadMessageRequest(messageID, success, cancel);
    }

    /// <summary>
    /// Marks one message read on the server. content is null when the result has none;
    /// updateIndexList collects, from "/message/show" updates, the positions in mMessageIds of
    /// cached messages that were replaced, and messages not yet cached are left out. success runs
    /// only after the profile refresh.
    /// </summary>
    public void ReadMessageRequest(string messageID, Action<ContentJSON, List<int>> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.ReadMessage(messageID);
        request.Send((NetworkResponse response) =>
        {     
            JsonData json = JsonMapper.ToObject(response.result);

            ContentJSON contentJSON;
            List<int> updateIndexList = new List<int>();

            if (json.Keys.Contains("content") && json["content"] != null)
            {
                contentJSON = JsonMapper.ToObject<ContentJSON>(json["content"].ToJson());
            }
            else
            {
                contentJSON = null;
                Debug.Log("ReadMessageRequest ReadMessageRequest contentJSON is null. response url:" + response.url + " messageID:" + messageID);
            }

            foreach (Update update in response.updates)
            {
                json = JsonMapper.ToObject(update.content);

                if (update.uri.Contains("/message/show"))
                {
                    MessageJSONContainer messageJSONContainer = JsonMapper.ToObject<MessageJSONContainer>(json["message"].ToJson());
                    Message message = new Message(messageJSONContainer);

                    if (this.mMessages.ContainsKey(message.id))
                    {
                        this.mMessages[message.id] = message;
                        // The index is into the full id list, not the unread list, even when the
                        // caller paged unread messages.
                        int index = System.Array.FindIndex(mMessageIds.ToArray(), mid => mid == message.id);
                        if (index >= 0)
                        {
                            updateIndexList.Add(index);
                        }
                    }
                }
            }

            ProfileManager.GetInstance().UpdateProfile(() =>
                                                       {
                                                           success.Invoke(contentJSON, updateIndexList);
                                                       });
        },
        (NetworkResponse response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:037", response.error,
                                () => { this.RetryReadMessageRequest(messageID, success, cancel); },
                                () => { if (cancel != null) { cancel.Invoke(); } }
                                );
        }, null);
    }

    // retry
    private void RetryReadMessageRequest(int index, Action<ContentJSON, List<int>> success, Action cancel)
    {
        this.ReadMessageRequest(index, success, cancel);
    }

    private void RetryReadMessageRequest(string messageID, Action<ContentJSON, List<int>> success, Action cancel)
    {
        this.ReadMessageRequest(messageID, success, cancel);
    }
     
    /*
     * read all message
     */
    public void ReadAllMessageRequest(Action<ContentJSON[], List<int>> success, Action cancel)
    {
        // Same flow as the single read: contents is null when the result has none, and
        // updateIndexList holds positions in the full id list of cached messages replaced by the
        // updates.
        NetworkRequest request = PLNetworkManager.Instance.ReadAllMessage();
        request.Send((NetworkResponse response) =>
        {     
            JsonData json = JsonMapper.ToObject(response.result);

            ContentJSON[] contentsJSON;
            List<int> updateIndexList = new List<int>();

            if (json != null && json.Keys.Contains("contents") && json["contents"] != null)
            {
                contentsJSON = JsonMapper.ToObject<ContentJSON[]>(json["contents"].ToJson());
            }
            else
            {
                contentsJSON = null;
            }

            foreach (Update update in response.updates)
            {
                json = JsonMapper.ToObject(update.content);

                if (update.uri.Contains("/message/show"))
                {
                    MessageJSONContainer messageJSONContainer = JsonMapper.ToObject<MessageJSONContainer>(json["message"].ToJson());
                    Message message = new Message(messageJSONContainer);

                    if (this.mMessages.ContainsKey(message.id))
                    {
                        this.mMessages[message.id] = message;
                        int index = System.Array.FindIndex(mMessageIds.ToArray(), mid => mid == message.id);
                        if (index >= 0)
                        {
                            updateIndexList.Add(index);
                        }
                    }
                }
            }

            ProfileManager.GetInstance().UpdateProfile(() =>
                                                       {
                                                           success.Invoke(contentsJSON, updateIndexList);
                                                       });
        },
        (NetworkResponse response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:038", response.error,
                                () => { this.RetryReadAllMessageRequest(success, cancel); },
                                () => { if (cancel != null) { cancel.Invoke(); } }
                                );
        }, null);
    }

    // retry
    private void RetryReadAllMessageRequest(Action<ContentJSON[], List<int>> success, Action cancel)
    {
        this.ReadAllMessageRequest(success, cancel);
    }

    /*
     * delete message
     */
    public void DeleteMessageRequest(int index, Action success, Action cancel)
    {
        // Guards like ShowMessageRequest's, then delegates by id.
        if (this.GetMessageCount() == 0)
        {
            Debug.LogError("MessageManager DeleteMessageRequest fatal error. mMessageIds.Count == 0");

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        if (index >= this.GetMessageCount())
        {
            Debug.LogError("MessageManager DeleteMessageRequest fatal error. mMessageIds.Count <= " + index);

            if (cancel != null)
            {
                cancel.Invoke();
            }

            return;
        }

        string messageID = this.mMessageIds[index];
        this.DeleteMessageRequest(messageID, success, cancel);
    }

    public void DeleteMessageRequest(string messageID, Action success, Action cancel)
    {
        // A cached message already in TRASH reports success without sending a request.
        if (this.mMessages.ContainsKey(messageID) && this.mMessages[messageID].container == MessageContainer.TRASH)
        {
            success.Invoke();
            return;
        }
        
        NetworkRequest request = PLNetworkManager.Instance.DeleteMessage(messageID);
        request.Send((NetworkResponse response) =>
        {
            if(this.mMessages.ContainsKey(messageID))
            {
                // The id stays in mMessageIds, so deleting does not shift the indexes of other
                // messages; only the cached container changes.
                this.mMessages[messageID].container = MessageContainer.TRASH;
            }

            success.Invoke();
        },                                                           
        (NetworkResponse response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:036", response.error,
                                () => { this.RetryDeleteMessageRequest(messageID, success, cancel); },
                                () => { if (cancel != null) { cancel.Invoke(); } }
                                );
        }, null);
    }

    // retry
    public void RetryDeleteMessageRequest(int index, Action success, Action cancel)
    {
        this.DeleteMessageRequest(index, success, cancel);
    }

    public void RetryDeleteMessageRequest(string messageID, Action success, Action cancel)
    {
        this.DeleteMessageRequest(messageID, success, cancel);
    }

}
