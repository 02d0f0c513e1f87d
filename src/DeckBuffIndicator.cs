/*
 * Shows one buff's icon, remaining turns and amount, or hides the icon and turn count when given
 * null, in which case amountLabel keeps its old text.
 */
using UnityEngine;


public class DeckBuffIndicator : MonoBehaviour
{
    [SerializeField]
    private UISprite iconSprite;
    [SerializeField]
    private UILabel remainingTurnCountLabel;
    [SerializeField]
    private UILabel amountLabel;

    void Start()
    {
    }

    void Update()
    {
    }

    public void SetBuffIcon(Buff buff)
    {
        if (buff == null)
        {
            iconSprite.enabled = false;
            remainingTurnCountLabel.enabled = false;
            return;
        }

        iconSprite.enabled = true;
        iconSprite.spriteName = buff.SpriteName();
        remainingTurnCountLabel.enabled = true;
        // Stage-only buffs show "S" instead of a turn count.
        if (buff.mbStageOnly)
        {
            remainingTurnCountLabel.text = "S";
        }
        else
        {
            // Shows one more than the stored duration, floored at 0: 2 displays "3", and -1 or
            // lower displays "0".
            int remainingTurnCount = Mathf.Max(buff.mRemainingTurnDuration + 1, 0);
            remainingTurnCountLabel.text = remainingTurnCount.ToString();
        }
        amountLabel.text = buff.AmountString();
    }
}
