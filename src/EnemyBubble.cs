/*
 * Lets a bubble's tint be set from code or from the inspector and pushes it to an SsSprite on the
 * same object. Ticking applyChangesImmediately applies the stored color on the next frame and then
 * clears the flag.
 */
using UnityEngine;

public class EnemyBubble : MonoBehaviour
{
  [SerializeField] private bool applyChangesImmediately = false;
  [SerializeField] private Color color = Color.white;

  // Use this for initialization
  void Start () 
  {
  
  }
  
  // Update is called once per frame
  void Update () 
  {
    if (applyChangesImmediately)
    {
      SetColor(color);
      applyChangesImmediately = false;
    }
  }

  public void SetColor(Color color)
  {
    this.color = color;
    
    // If there is no SsSprite, the color is only stored.
    SsSprite SsSpriteComponent = GetComponent<SsSprite>();
    if (SsSpriteComponent != null)
    {
      GameUIUtility.SetSsSpriteBlendColor(SsSpriteComponent, color, null);
    }
  }
}
