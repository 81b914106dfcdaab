/*
 * One news entry with a title label and a body label; its height is the body label's height plus
 * 100, which TitleNewsCtrl uses to stack entries.
 */
using UnityEngine;

public class TitleNewsUnit : MonoBehaviour {

    public UILabel dataLabel;
    public UILabel titleLabel;
    public UISprite back;

    public void SetNews(string title, string data)
    {
        titleLabel.text = title;
        dataLabel.text = data;
    }

    public int GetHeight()
    {
        return dataLabel.height + 100;
    }
}
