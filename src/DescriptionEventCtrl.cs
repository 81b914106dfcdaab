using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Raycasts under the mouse each frame and reports hover enter and leave to the DescriptionUnits
/// hit.
/// </summary>
public class DescriptionEventCtrl : MonoBehaviour
{
    static DescriptionEventCtrl This;

    UICamera uiCamera;

    List<DescriptionUnit> unitsOver = new List<DescriptionUnit>();
    List<DescriptionUnit> thisFrameOver = new List<DescriptionUnit>();

    void Awake()
    {
        This = this;
        uiCamera = GetComponent<UICamera>();
    }

    void Update()
    {

        // First make sure that we are enabled and that input is allowed.
        Vector3 pos = Input.mousePosition;

        if (!uiCamera.enabled || !NGUITools.GetActive(uiCamera.gameObject))
            return;

        // First we determine which object is under the touch or mouse
        Camera currentCamera = uiCamera.cachedCamera;
        Vector3 screenPos = currentCamera.ScreenToViewportPoint(pos);

        // Not a valid position on the screen? Exit.
        if (float.IsNaN(screenPos.x) || float.IsNaN(screenPos.y))
            return;

        if (screenPos.x < 0f || screenPos.x > 1f || screenPos.y < 0f || screenPos.y > 1f)
            return;

		Ray ray = currentCamera.ScreenPointToRay(pos);

		int mask = currentCamera.cullingMask & (int)uiCamera.eventReceiverMask;
		float rangeDistance = (uiCamera.rangeDistance > 0f) ? uiCamera.rangeDistance : currentCamera.farClipPlane - currentCamera.nearClipPlane;

		RaycastHit[] hits = Physics.RaycastAll(ray, rangeDistance, mask);

        thisFrameOver.Clear();
        // Units are registered whenever at least one collider is hit; no hit clears all
        // hovers.
        if (hits.Length>0)
		{
			for (int i = 0; i < hits.Length; ++i)
			{
				GameObject hoveredItem = hits[i].collider.gameObject;
                DescriptionUnit unit = hoveredItem.GetComponent<DescriptionUnit>();
                if (!(unit == null))
                {
                    thisFrameOver.Add(unit);
                    if(!unitsOver.Contains(unit))
                    {
                        unit.DescriptionOnHover(true);
                        unitsOver.Add(unit);
                    }
                }
			}
		}
        // Walking by index with --i after RemoveAt keeps the next element from being skipped.
        for (int i = 0; i < unitsOver.Count; ++i)
        {
            if (thisFrameOver.Contains(unitsOver[i]))
                continue;
            unitsOver[i].DescriptionOnHover(false);
            unitsOver.RemoveAt(i);
            --i;
        }
    }

}
