/*
 * A tile object holding a health value and an element, which marks its own type on Start.
 */
using UnityEngine;

public class PlayerMeatShield : TileObject {

  public int mHealth;
  public Element element;

  void Start () {
    mTileObjectType = TileObjectType.PlayerMeatShield;
  }
}
