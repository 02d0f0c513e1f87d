/*
 * Destroys its own GameObject on the first frame it has no children.
 */
using UnityEngine;


// 子が存在しなくなったら破壊する
public class CFX_AutodestructWhenNoChildren : MonoBehaviour
{
    void Update ()
    {
        if(transform.childCount == 0)
        {
            GameObject.Destroy(this.gameObject);
        }
    }
}
