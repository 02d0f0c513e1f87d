/*
 * Frames a rectangular spotlight hole with four overlay objects around it. SetSize moves the top
 * and bottom overlays to half the height above and below center, and the left and right ones to
 * half the width on either side. It also stretches the side overlays' y scale to the height so
 * they fill the gap between top and bottom.
 */
using UnityEngine;

/// <summary>
/// 矩形のスポットライト用のコントローラクラス
/// </summary>
public class RectangleSpotlightController : SpotlightController
{
    [SerializeField]
    private GameObject topOverlay;
    [SerializeField]
    private GameObject bottomOverlay;
    [SerializeField]
    private GameObject rightOverlay;
    [SerializeField]
    private GameObject leftOverlay;

    #region Unity msg
    private void Start()
    {
    }

    private void Update()
    {
    }
    #endregion

    #region Public
    /// <summary>
    /// 矩形のスポットライトのサイズを変更する
    /// </summary>
    /// <param name="width">幅</param>
    /// <param name="height">高さ</param>
    public void SetSize(float width, float height)
    {
        // For example, a 200 by 100 hole puts the top overlay at y 50, the bottom at y -50, the
        // left at x -100 and the right at x 100.
        topOverlay.transform.localPosition = new Vector3(topOverlay.transform.localPosition.x, height / 2.0f, topOverlay.transform.localPosition.z);
        bottomOverlay.transform.localPosition = new Vector3(bottomOverlay.transform.localPosition.x, -height / 2.0f, bottomOverlay.transform.localPosition.z);
        leftOverlay.transform.localPosition = new Vector3(-width / 2.0f, leftOverlay.transform.localPosition.y, leftOverlay.transform.localPosition.z);
        rightOverlay.transform.localPosition = new Vector3(width / 2.0f, rightOverlay.transform.localPosition.y, rightOverlay.transform.localPosition.z);


        // Only the side overlays are scaled; the top and bottom ones keep their own scale and x
        // position.
        leftOverlay.transform.localScale = new Vector3(leftOverlay.transform.localScale.x, height, leftOverlay.transform.localScale.z);
        rightOverlay.transform.localScale = new Vector3(rightOverlay.transform.localScale.x, height, rightOverlay.transform.localScale.z);
    }

    #endregion
}
