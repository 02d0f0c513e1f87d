/*
 * Holds the JSON shapes for message id lists and single messages, and turns one parsed message
 * into a Message with an enum container and a local creation time.
 */
using System;
using UnityEngine;
using LitJson;

public class MessageIdsJSONContainer
{
		public string[] ids;
}

public class MessageJSONContainer
{
		public string id;
		public string icon;
		public string title;
		public string body;
		public bool is_read;
		public bool is_trash;
		public string container;
		public PresentContentJSONContainer content;
		public string created_at;
}

public class Message
{
		public string id;
		public string icon;
		public string title;
		public string body;
		public bool is_read;
		public MessageContainer container;
		public PresentContentJSONContainer content;
		public DateTime created_at;

		public Message ()
		{
		}

		public Message (MessageJSONContainer inContainer)
		{
				this.id = inContainer.id;
				this.icon = inContainer.icon;
				this.title = inContainer.title;
				this.body = inContainer.body;
				this.is_read = inContainer.is_read;
				// Any container string other than "trash", including null, becomes INBOX.
				this.container = inContainer.container == "trash" ? MessageContainer.TRASH : MessageContainer.INBOX;
				this.content = inContainer.content;
				// The server time string is converted to local time through ApplicationManager.
				this.created_at = ApplicationManager.GetInstance ().GetLocalDateTime (inContainer.created_at);
		}
}
