/*
 * Hides and shows particle effects under this object through their IInvisibleChild components,
 * driven by a counter of hide requests and a fog-of-war flag. Either source alone hides the
 * children; they are shown only when the counter is zero and fog is clear. Every effective call
 * walks the child hierarchy again, including inactive objects, and relies on the children to
 * ignore repeated states.
 */
using UnityEngine;

public class ParticleInvisibleCtrl : MonoBehaviour, IInvisible
{
    private int _invisibleCounter;
    private bool _fogOfWarInvisible;

    #region IInvisible

    /// <summary>
    /// E.g. two true calls give counter 2; the first false leaves 1 and changes nothing, and the
    /// second reaches 0 and shows the children if fog is clear. ignoreCounter resets the counter to
    /// 0 at once, and the clamp stops extra false calls from leaving it negative.
    /// </summary>
    public void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {
        if (invisible)
        {
            _invisibleCounter++;
            UpdateVisibility();
        }
        else
        {
            _invisibleCounter--;
            if (_invisibleCounter <= 0 || ignoreCounter)
            {
                _invisibleCounter = 0;
                UpdateVisibility();
            }
        }
    }

    public bool isInvisible
    {
        get
        {
            return _invisibleCounter > 0;
        }
    }

    /// <summary>
    /// Applies immediately; clearing fog here still leaves the children hidden while the counter is
    /// above zero.
    /// </summary>
    public void MakeFogOfWarInvisible(bool invisible)
    {
        _fogOfWarInvisible = invisible;
        UpdateVisibility();
    }

    public bool isFogOfWarInvisible
    {
        get
        {
            return _fogOfWarInvisible;
        }
    }

    #endregion IInvisible

    void UpdateVisibility()
    {
        if (isInvisible || isFogOfWarInvisible)
        {
            IInvisibleChild[] childs = GetComponentsInChildren<IInvisibleChild>(true);
            if (childs != null && childs.Length > 0)
            {
                foreach (IInvisibleChild c in childs)
                {
                    if (c != null)
                    {
                        c.MakeInvisible(true);
                    }
                }
            }
        }
        else
        {
            IInvisibleChild[] childs = GetComponentsInChildren<IInvisibleChild>(true);
            if (childs != null && childs.Length > 0)
            {
                foreach (IInvisibleChild c in childs)
                {
                    if (c != null)
                    {
                        c.MakeInvisible(false);
                    }
                }
            }
        }
    }
}
