/*
 * Keeps a buff indicator over the player on x and y while keeping its own depth, and switches a
 * poison effect group.
 */
using UnityEngine;

public class PlayerBuffIndicator : BuffIndicator
{
  [SerializeField] private GameObject playerObject;
  [SerializeField] private GameObject playerHealthGroup;
  [SerializeField] private GameObject poisonEffectGroup;

  void Start() {

    // Start hides the group, so a ShowPoison(true) made before Start runs is undone here.
    poisonEffectGroup.SetActive(false);
  }

  public void ShowPoison(bool inbShow) {
    poisonEffectGroup.SetActive(inbShow);
  }

  void Update() {
    if (playerObject != null) {
      transform.position = new Vector3(playerObject.transform.position.x, playerObject.transform.position.y, transform.position.z);
    }
  }

}
