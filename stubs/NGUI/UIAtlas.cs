// Stand-in for NGUI 2.x's UIAtlas: the sprite atlas a UISprite names; holds nothing, as nothing is drawn.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
