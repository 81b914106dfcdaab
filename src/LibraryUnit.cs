/*
 * One library entry, with a name label, a description label, an optional image copy and a
 * separator line placed at the bottom of the entry. GetHeight gives both the line position and the
 * vertical spacing LibraryPanel uses when stacking entries.
 */
using UnityEngine;

public class LibraryUnit : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public float buttonBorder = 20;
    public Transform imagePos;
	public Transform imagePos_sub;
	public UISprite subcategory;
    public GameObject line;

    private GameObject _image;

    public void SetName(string name, string sortingName)
    {
        gameObject.name = string.IsNullOrEmpty(sortingName) ? name : sortingName;
        nameLabel.text = name;
    }

    public void SetDescription(string description)
    {
        descriptionLabel.text = description;
        // The line is moved after the text is set, because the height depends on the description
        // label.
        line.transform.localPosition = new Vector3(line.transform.localPosition.x, -GetHeight(), line.transform.localPosition.z);
    }

    public float GetHeight()
    {
        // Height is the description label's height minus its local y plus buttonBorder, with a
        // floor of 200. For example, height 120 at y -40 with a border of 20 gives 180, which is
        // raised to 200.
        return Mathf.Clamp(descriptionLabel.height - descriptionLabel.transform.localPosition.y + buttonBorder, 200, float.MaxValue);
    }

    public void SetImage(GameObject imagePrefab, bool subCategory = false)
    {
        var position = subCategory ? imagePos_sub : imagePos;

        // Any earlier image is destroyed even when the new prefab is null, which leaves the entry
        // without an image.
        if (_image != null)
        {
            Destroy(_image);
        }

        if (imagePrefab == null)
            return;

        _image = NGUITools.AddChild(position.gameObject, imagePrefab);
        
        var uiHandler = _image.GetComponentInChildren<UIHandler>();
        if (uiHandler != null)
            uiHandler.unlocked = true;

        // The button and colliders in the copy are disabled, so the image does not react to clicks
        // inside the library.
        var btn = _image.GetComponentInChildren<UIButton>();
        if (btn != null)
            btn.enabled = false;

        var colliders = _image.GetComponentsInChildren<Collider>();
        if (colliders != null)
            foreach (var col in colliders)
                col.enabled = false;
    }

    public bool showLine
    {
        get { return line.activeSelf; }
        set { line.SetActive(value); }
    }
}
