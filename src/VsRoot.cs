/*
 * Holds two URL-backed textures. Init starts loading one monster texture into each from fixed
 * identifiers, with completion callbacks that do nothing.
 */
using UnityEngine;

public class VsRoot : MonoBehaviour
{
	[SerializeField] UITextureWithURL monsterTex1;

	[SerializeField] UITextureWithURL monsterTex2;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	//**************************************************

	//初期化
	public void Init()
	{
		string resourceURL1 = FileUtility.MonsterTextureURL("PL0013");
		monsterTex1.BeginLoadingImage( resourceURL1 , () => {});
	
		string resourceURL2 = FileUtility.MonsterTextureURL("PL0012");
		monsterTex2.BeginLoadingImage( resourceURL2 , () => {});
	}

}
