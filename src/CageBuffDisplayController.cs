/*
 * Holds the buff sprite and ratio label for a cage's buff display.
 */
using UnityEngine;


public class CageBuffDisplayController : MonoBehaviour
{
    public UISprite buffAttribute;
    public UILabel buffRatio;
}
