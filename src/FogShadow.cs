using UnityEngine;

/// <summary>
/// The drop shadow under the fog.
/// </summary>
public class FogShadow : MonoBehaviour {
}
