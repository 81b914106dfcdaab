/*
 * Snaps an NGUI scroll view to fixed x positions listed in edges. After a drag, or when the arrow
 * methods are called, it finds the edge nearest the transform's x, springs to it or a neighbour,
 * updates the arrow buttons and raises onScrollTo. With stopScrollWhenVertical set, vertical drag
 * totalling more than verticalStopDelta disables the scroll view until the mouse button is
 * released. ScrollTo(Vector3) and the FixScroll methods move the view directly and clamp it to its
 * bounds.
 */
using UnityEngine;

public class ScrollViewCtrl : MonoBehaviour
{
	public delegate void OnScrollTo(int index);
	public OnScrollTo onScrollTo;

	[HideInInspector]
	public bool disabled;

    public int maxEdgeOffcet=100;
    public int fixScroll=128;
    /// <summary>
    /// Target transform x for each page index. ScrollTo(int) does no range check, so index must be
    /// 0 to Length-1.
    /// </summary>
    public int[] edges;
    public GameObject btnScrollRight;
    public GameObject btnScrollLef;
    UIScrollView scrollView;
    bool draging;
	bool inited;

	int _currentIndex;

	void Awake()
	{
		Init();
        UICamera.onDrag += OnMouseMove;
    }	

	void OnDestroy()
	{
        UICamera.onDrag -= OnMouseMove;
    }

    public bool stopScrollWhenVertical;


    /// <summary>
    /// Runs only once. It is called from Awake and again before use, so methods called before Awake
    /// still find the scroll view.
    /// </summary>
    void Init()
	{
		if (inited) {
			return;
		}
		scrollView = gameObject.GetComponent<UIScrollView>();
		scrollView.onDragStarted += OnDragStarted;
		scrollView.onDragFinished += OnDragFinished;
		inited = true;
	}

	public void ScrollRight()
	{
		if (edges == null || edges.Length == 0) {
			return;
		}
		int near;
		float nearDist;
		FindNear(out near, out nearDist);
		if (near < edges.Length-1) {
			ScrollTo(near + 1);
		}
	}

	public void ScrollLeft()
	{
		if (edges == null || edges.Length == 0) {
			return;
		}
		int near;
		float nearDist;
		FindNear(out near, out nearDist);
		if (near > 0)
        {
			ScrollTo(near - 1);
		} 
	}

	/// <summary>
	/// Linear search for the edge closest to the current x. nearDist is signed as position minus
	/// edge, e.g. x=-250 with edges {0,-200,-400} gives near 1 and nearDist -50. edges must not be
	/// empty.
	/// </summary>
	void FindNear(out int near, out float nearDist)
	{
		Init();
		near = 0;
		nearDist = transform.localPosition.x - edges[0];
        for (int i = 1; i < edges.Length; i++) {
			var dist = transform.localPosition.x - edges[i];
			if (Mathf.Abs(dist) < Mathf.Abs(nearDist)) {
				near = i;
				nearDist = dist;
			}
		}
	}


	public int currentIndex
	{
		get
		{ return _currentIndex; }
	}

	public void ScrollTo(int index)
	{
		if (disabled)
		{ return; }

		if (edges == null || edges.Length == 0) {
			return;
		}
		Init();
		var v=transform.localPosition;
		v.x = edges[index];

		// Springs toward the edge with strength 13 rather than jumping to it.
		SpringPanel.Begin(scrollView.gameObject, v, 13);

		if (btnScrollLef != null)
		{
		    if (index == 0)
		    {
		        btnScrollLef.SetActive(false);
		    }
		    else
		    {
		        btnScrollLef.SetActive(true);
		    }
		}

	    if (btnScrollRight != null)
	    {
	        if (index >= (edges.Length-1))
	        {
	            btnScrollRight.SetActive(false);
	        }
	        else
	        {
	            btnScrollRight.SetActive(true);
	        }
	    }

        _currentIndex = index;
        if (onScrollTo != null)
        {
            onScrollTo(index);
        }
    }

	public void ScrollTo(Vector3 targetPosition)
	{
		Init();
		// Moves the view so its local position becomes -targetPosition, then clamps it to the
		// content bounds.
		scrollView.MoveRelative(-targetPosition - scrollView.transform.localPosition);
		scrollView.InvalidateBounds();
		scrollView.RestrictWithinBounds(true);
	}

	public void FixScrollRight()
    {
        // Shifts the content left by fixScroll units, 128 by default, then clamps.
        var v=new Vector3(-fixScroll, 0);

        scrollView.MoveRelative(v);
        scrollView.RestrictWithinBounds(true);

    }

    public void FixScrollLeft()
    {
        var v = new Vector3(fixScroll, 0);

        scrollView.MoveRelative(v);
        scrollView.RestrictWithinBounds(true);
    }


    void OnDragStarted()
	{
		draging = true;
        _dragSumDelata = Vector2.zero;
  }

    void OnDragFinished()
    {
        draging = false;

        if (edges == null || edges.Length == 0)
        {
          return;
        }
        int near;
        float nearDist;
        FindNear(out near, out nearDist);
        // A drag that ends further than maxEdgeOffcet from every edge moves one page. Example:
        // with limit 100 and nearDist -150 it goes to near+1; a positive distance goes to near-1.
        if (Mathf.Abs(nearDist)>maxEdgeOffcet)
        {
          if (nearDist<0)//right
          {
              if (near < edges.Length - 1)
              {
                  ScrollTo(near + 1);
              }
          }
          else
          {
              if (near > 0)
              {
                  ScrollTo(near - 1); 
              }
          }
        }
        else
        {
          // Inside the limit, it snaps back when nearest is the current page. Otherwise it snaps
          // only when overshooting outward past the first or last edge, and leaves the position
          // alone in any other case.
          if (near==_currentIndex)
          {
              ScrollTo(near);
              return;
          }

          if (near == 0 && nearDist < 0)
          {
              ScrollTo(near);
          }
          else if (near == edges.Length - 1 && nearDist > 0)
          {
              ScrollTo(near);
          }
        }
	}

    private Vector2 _dragSumDelata;

    public float verticalStopDelta=32;

    /// <summary>
    /// Для того чтобы можно было скролибть записи игроко если они есть
    /// </summary>
    private void OnMouseMove(GameObject go, Vector2 delata)
    {
      if (!stopScrollWhenVertical)
      {
        return;
      }
      if (!scrollView.isDragging)
      {
        return;
      }

      // Only y accumulates. The sum resets when a drag starts and when the view is re-enabled.
      _dragSumDelata.y += delata.y;

      if (_dragSumDelata.y > verticalStopDelta)
      {
        // Releasing the press and disabling the view stops horizontal scrolling for the rest of
        // this gesture.
        scrollView.Press(false);
        scrollView.enabled = false;
      }
    }

    void LateUpdate()
    {
      if (stopScrollWhenVertical)
      {
        
        // The view is re-enabled in the first frame the left mouse button is up, and the
        // accumulated delta is cleared.
        if (!scrollView.enabled)
        {
          if (Input.GetMouseButton(0))
          {
            return;
          }
        
          scrollView.enabled = true;
          _dragSumDelata = Vector2.zero;
        }
      }
    }
}
