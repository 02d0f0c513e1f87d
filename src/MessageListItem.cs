/*
 * Shows one message as a list row, with a chest, a plain icon or no icon, and moves the title and
 * body labels to fit. SetMessageData sets everything up and then calls SetIsRead, which updates
 * the unread badge and the chest's look. A tap plays a sound and passes the row to
 * didPressDelegate.
 */
using UnityEngine;

public class MessageListItem : MonoBehaviour
{
	public System.Action<MessageListItem> didPressDelegate;

	[SerializeField]
	private GameObject iconContainer;
	[SerializeField]
	private RewardContainer icon;
	[SerializeField]
	private UISysFontLabel titleLabel;
	[SerializeField]
	private UISysFontLabel bodyLabel;
	[SerializeField]
	private BadgeUIController badge;
	[SerializeField]
	private float iconWidth = 60.0f;
	[SerializeField]
	private float iconMargin = 8.0f;
	[SerializeField]
	private float maxLabelWidth = 414.0f;
	[SerializeField]
	private Vector3 chestIconOffset = new Vector3(-2f, 10f, 0f);
	private Message messageData;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetMessageData(Message messageData)
	{
		this.messageData = messageData;
		// Attached content wins over an icon name. The chest is placed at chestIconOffset here,
		// but it is filled in by SetIsRead.
		if (messageData.content != null)
		{
			icon.gameObject.SetActive(true);
			icon.transform.localPosition = chestIconOffset;
		}
		else if (!string.IsNullOrEmpty(messageData.icon))
		{
			icon.gameObject.SetActive(true);
			icon.transform.localPosition = Vector3.zero;
			icon.SetUp(messageData.icon, RewardContainer.IconType.Normal);
		}
		else
		{
			icon.gameObject.SetActive(false);
		}
		titleLabel.Text = messageData.title;
		// Line breaks are removed rather than normalised, so the body stays on one line in the
		// row.
		bodyLabel.Text = messageData.body.Replace("\r\n", string.Empty);
		if (icon.gameObject.activeSelf)
		{
			// With an icon and the default values, the text starts 30+8=38 units right of the
			// container centre and is 414-60-8=346 pixels wide. Without one it starts 30 units
			// left of that centre and uses the full 414.
			titleLabel.transform.localPosition = new Vector3(iconContainer.transform.localPosition.x + iconWidth / 2f + iconMargin, titleLabel.transform.localPosition.y, titleLabel.transform.localPosition.z);
			titleLabel.MaxWidthPixels = (int)(maxLabelWidth - iconWidth - iconMargin);
		}
		else
		{
			titleLabel.transform.localPosition = new Vector3(iconContainer.transform.localPosition.x - iconWidth / 2f, titleLabel.transform.localPosition.y, titleLabel.transform.localPosition.z);
			titleLabel.MaxWidthPixels = (int)maxLabelWidth;
		}
		bodyLabel.transform.localPosition = new Vector3(titleLabel.transform.localPosition.x, bodyLabel.transform.localPosition.y, bodyLabel.transform.localPosition.z);
		bodyLabel.MaxWidthPixels = titleLabel.MaxWidthPixels;
		SetIsRead(messageData.is_read);
	}

	public void SetIsRead(bool isRead)
	{
		badge.gameObject.SetActive(!isRead);
		// The content icon is rebuilt on every call. A read message shows its chest opened without
		// animation and emptied, or a gray tint if there is no chest.
		if (messageData.content != null)
		{
			icon.SetUp(messageData.content, true, true);
			if (isRead)
			{
				RewardChest chest = icon.GetChest();
				if (chest != null)
				{
					chest.Open(false, 0f, null);
					chest.ClearIcon();
				}
				else
				{
					GameUIUtility.SetColorRecursively(icon.gameObject, Color.gray);
				}
			}
		}
	}

	public Message GetMessageData()
	{
		return messageData;
	}

	public string GetMessageID()
	{
		// A row that has not been given a message yet returns null.
		if (messageData == null)
		{
			return null;
		}
		return messageData.id;
	}

	private void DidPressButton()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}
		if (didPressDelegate != null)
		{
			didPressDelegate(this);
		}
	}
}
