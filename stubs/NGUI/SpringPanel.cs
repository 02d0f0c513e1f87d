// Stand-in for NGUI 2.x's SpringPanel: the spring that eases a panel back into place; the game only finds and destroys it.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
}
