// Stand-in for Unity's Renderer: holds the materials of a GameObject; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] mSharedMaterials = new Material[0];
		private bool mMaterialInstanced;

		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials
		{
			get { return (Material[])mSharedMaterials.Clone(); }
			set
			{
				mSharedMaterials = (value != null) ? (Material[])value.Clone() : new Material[0];
				mMaterialInstanced = false;
			}
		}

		public Material sharedMaterial
		{
			get { return (mSharedMaterials.Length > 0) ? mSharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		// As in Unity, the first read makes this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null)
				{
					return null;
				}
				if (!mMaterialInstanced)
				{
					mSharedMaterials[0] = new Material(shared);
					mMaterialInstanced = true;
				}
				return mSharedMaterials[0];
			}
			set
			{
				sharedMaterial = value;
				mMaterialInstanced = true;
			}
		}
	}
}
