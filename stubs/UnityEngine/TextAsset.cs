// Stand-in for Unity's TextAsset: a text file asset.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		private string mText;

		public TextAsset()
			: this(string.Empty)
		{
		}

		public TextAsset(string text)
		{
			mText = text;
		}

		public string text
		{
			get { return mText; }
		}
	}
}
