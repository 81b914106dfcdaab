/*
 * One category button in the library: it shows a name, takes the sorting name (when set) as its
 * GameObject name, forwards clicks to LibraryPanel's static handler and colors its label by the
 * selection flag.
 */
using UnityEngine;

public class LibraryCategory : MonoBehaviour
{
    public Color unselectedColor;
    public Color selectedColor;
    public UILabel nameLabel;

    private bool _selection;

    public void SetName(string name, string sortingName)
    {
        gameObject.name = string.IsNullOrEmpty(sortingName) ? name : sortingName;
        nameLabel.text = name;
    }

    public void OnClickCategory()
    {
        LibraryPanel.OnClicCategory(this);
    }

    public bool selection
    {
        get
        {
            return _selection;
        }
        set
        {
            _selection = value;
            nameLabel.color = value ? selectedColor : unselectedColor;
        }
    }
}
