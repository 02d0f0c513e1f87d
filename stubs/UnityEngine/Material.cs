// Stand-in for Unity's Material: keeps its colour, main texture and the colour properties set on it; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		private Texture mMainTexture;

		public Material(Shader shader)
		{
			mColors["_Color"] = Color.white;
		}

		internal Material(Material source)
		{
			name = source.name;
			mColors = new Dictionary<string, Color>(source.mColors);
			mMainTexture = source.mMainTexture;
		}

		public Color color
		{
			get
			{
				Color value;
				return mColors.TryGetValue("_Color", out value) ? value : Color.white;
			}
			set { mColors["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get { return mMainTexture; }
			set { mMainTexture = value; }
		}

		/// <summary>
		/// Only colours set on this object count here, the default _Color included; Unity's
		/// HasProperty asks the material's shader instead.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return mColors.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color value)
		{
			mColors[propertyName] = value;
		}
	}
}
