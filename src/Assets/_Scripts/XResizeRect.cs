/*
 * Lets the crop rectangle be dragged across the photo while keeping it inside the bounds set by
 * InitLimitRect. It also tells XResizePhoto when a drag starts and ends.
 */
using UnityEngine;

public class XResizeRect : MonoBehaviour {
	
	public XResizePhoto resizeMgr;
	
	private Plane mPlane;
	private Vector3 mLastPos;
	private Rect m_limitRect;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void InitLimitRect(Rect rect)
	{
		m_limitRect = rect;
	}

	void OnPress(bool pressed)
	{
		if (pressed) {
			mLastPos = UICamera.lastHit.point;
			
			Transform trans = UICamera.currentCamera.transform;
			// A plane facing the camera through the press point; each drag step is measured as
			// movement along this plane.
			mPlane = new Plane(trans.rotation * Vector3.back, mLastPos);
			resizeMgr.BeginDrag (true);
		} else {
			resizeMgr.EndDrag(true);
		}
		
	}
	
	void OnDrag(Vector2 delta) {
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		float dist = 0f;
		
		if (mPlane.Raycast(ray, out dist)) {
			Vector3 currentPos = ray.GetPoint(dist);
			Vector3 offset = currentPos - mLastPos;
			mLastPos = currentPos;
			
			if (offset.x != 0f || offset.y != 0f) {
				offset = base.transform.InverseTransformDirection(offset);
				offset = base.transform.TransformDirection(offset);
			}
			// Only x and y move, so depth stays fixed.
			offset.z = 0f;
			base.transform.position += offset;

			Vector3 cpos = base.transform.localPosition;
			float x = cpos.x - (base.transform.localScale.x / 2f);
			float y = cpos.y + (base.transform.localScale.y / 2f);
			float right = cpos.x + (base.transform.localScale.x / 2f);
			float bottom = cpos.y - (base.transform.localScale.y / 2f);

			// A step that would push any edge past the bounds is fully undone, so at an edge the
			// rectangle stops instead of sliding along it.
			if (x < m_limitRect.xMin || y > m_limitRect.yMax || right > m_limitRect.xMax || bottom < m_limitRect.yMin) {
				base.transform.position -= offset;
			}
		}
	}
}
