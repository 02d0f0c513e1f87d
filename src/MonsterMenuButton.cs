/*
 * Menu button whose optional comment text hides both the label and, when assigned, its background
 * whenever the text is null or empty.
 */
using UnityEngine;

public class MonsterMenuButton : GameUIButton {

    [SerializeField]
    private UISysFontLabel commentLabel;

    [SerializeField]
    private GameObject commentBG;

    public void SetCommentLabel(string text) {
        commentLabel.Text = (!string.IsNullOrEmpty(text) ? text : string.Empty);
        bool hasComment = !string.IsNullOrEmpty(text);
        commentLabel.gameObject.SetActive(hasComment);
        if(commentBG != null) {
            commentBG.SetActive(hasComment);
        }
    }
}
