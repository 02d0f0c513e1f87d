using UnityEngine;

public class NewsListItem : MonoBehaviour
{
	[SerializeField]
	private UITextureWithURL texture;

	private News newsData;

	private bool isPressing;

	/// <summary>
	/// Looked up lazily on the first press and cached; stays null if no ancestor has the
	/// controller.
	/// </summary>
	private NewsListViewController parent;

	public void SetNewsData(News newsData)
	{
		this.newsData = newsData;
		this.texture.gameObject.SetActive(true);
		this.texture.BeginLoadingImage(newsData.image_url);
	}

	public void CancelInteractions()
	{
		// Clearing this makes the next release do nothing, neither ending a drag nor opening the
		// link.
		this.isPressing = false;
	}

	public void OpenURL()
	{
		LobbyUIController.GetInstance().OpenURL(this.newsData.url_scheme);
	}

	private void OnPress(bool isDown)
	{
		if (this.parent == null)
		{
			this.parent = GameUIUtility.FindComponentInParents<NewsListViewController>(base.gameObject);
		}
		// A press always starts a drag on the parent; only a release with no drag under way counts
		// as a tap.
		if (isDown)
		{
			this.isPressing = true;
			if (this.parent != null)
			{
				this.parent.BeginDragging();
			}
		}
		else if (this.isPressing)
		{
			this.isPressing = false;
			if (this.parent != null && this.parent.IsDragging())
			{
				this.parent.EndDragging();
			}
			else
			{
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
				}
				this.OpenURL();
			}
		}
	}
}
