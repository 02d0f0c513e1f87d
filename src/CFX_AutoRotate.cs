/*
 * Spins the object each frame by rotation degrees per second in the chosen space.
 */
using UnityEngine;


// 自動回転
public class CFX_AutoRotate : MonoBehaviour
{
    public Vector3 rotation;
    public Space space = Space.Self;

    void Update ()
    {
        transform.Rotate(rotation * Time.deltaTime, space);
    }
}
