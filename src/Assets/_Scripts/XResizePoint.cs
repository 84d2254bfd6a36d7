/*
 * Turns drags on a handle into uniform resize steps for an XResizePhoto. A press records the hit
 * point and a camera-facing plane through it, then starts the manager's drag. Each drag step
 * projects the pointer onto that plane and moves the handle.
 */
using UnityEngine;

public class XResizePoint : MonoBehaviour {

	public XResizePhoto resizeMgr;
	public Vector3 domain;

	private Plane mPlane;
	private Vector3 mLastPos;
	
	void Start () {
	
	}
	
	void Update () {
	
	}

	void OnPress(bool pressed)
	{
		if (pressed) {
			mLastPos = UICamera.lastHit.point;
			
			Transform trans = UICamera.currentCamera.transform;
			mPlane = new Plane(trans.rotation * Vector3.back, mLastPos);
			resizeMgr.BeginDrag ();
		} else {
			resizeMgr.EndDrag();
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
			// Zeroing z keeps the handle on its current depth.
			offset.z = 0f;

			// 위치변경
			Vector3 cpos = base.transform.localPosition;
			base.transform.position += offset;
			offset = (base.transform.localPosition - cpos) * 2f;
			// Only the larger local axis shift is used, doubled, for both scale axes. For example,
			// a move of (5, 2) becomes (10, 4), so x wins and the change is (10·domain.x,
			// 10·domain.x, 0).
			if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y)) {
				resizeMgr.UpdateRectScale(new Vector3( offset.x * domain.x, offset.x * domain.x, 0f ));
			} else {
				resizeMgr.UpdateRectScale(new Vector3( offset.y * domain.y, offset.y * domain.y, 0f ));
			}
		}
	}
}
