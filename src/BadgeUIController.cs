/*
 * Shows a count on a badge label, capped as "99+", and hides the badge below one.
 */
using UnityEngine;

public class BadgeUIController : MonoBehaviour
{
    [SerializeField] private UISysFontLabel badgeLabel;
    void Start()
    {

    }

    void Update()
    {

    }

    public void SetValue(int value)
    {
        badgeLabel.Text = value > 99 ? "99+" : value.ToString();
        // Zero and negative counts deactivate the whole badge object.
        gameObject.SetActive(value >= 1);
    }
}
