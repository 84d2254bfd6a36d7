/*
 * Crops a square region out of a photo. InitPhoto fits the photo into an 800-unit box and resets
 * the crop rectangle and its four corner handles. It also passes the image bounds to the
 * rectangle's XResizeRect. BeginDrag and EndDrag bracket each drag, and EndDrag snaps the handles
 * to the rectangle and crops again. CaptureScreen turns handle positions into pixel coordinates
 * and copies them into a preview texture, which OnButtonSave passes to the InitPhoto handler.
 */
using UnityEngine;

public class XResizePhoto : MonoBehaviour
{
	public UITexture	imageTex;
	public Transform	tRect;
	public Transform	tLeftTop;
	public Transform	tLeftBottom;
	public Transform	tRightTop;
	public Transform	tRightBottom;
	public UITexture	previewTex;

	private Texture2D	m_photoTex;
	private System.Action<Texture2D>	m_eventHandler;
	/// <summary>
	/// Starting positions, captured in Awake so every InitPhoto call restores the same layout.
	/// </summary>
	private Vector3		m_orgPosLT;
	private Vector3		m_orgPosRT;
	private Vector3		m_orgPosLB;
	private Vector3		m_orgPosRB;
	private Vector3		m_orgRect;
	/// <summary>
	/// Image bounds in the rectangle's local space, centred on zero; both drag limits and scale
	/// limits are tested against it.
	/// </summary>
	private Rect		m_limitRect;

	// Use this for initialization
	void Awake () {
		m_orgRect = tRect.localPosition;
		m_orgPosLT = tLeftTop.localPosition;
		m_orgPosRT = tRightTop.localPosition;
		m_orgPosLB = tLeftBottom.localPosition;
		m_orgPosRB = tRightBottom.localPosition;
	}

	public void InitPhoto(Texture2D tex, System.Action<Texture2D> eventHandler)
	{
		m_photoTex = tex;
		imageTex.mainTexture = m_photoTex;

		// The longer side becomes 800, so a 1600x1200 photo gets scale (800, 600) and bounds x
		// -400..400, y -300..300.
		float aspect = 1.0f * m_photoTex.width / m_photoTex.height;
		if (aspect >= 1.0f) {
			imageTex.transform.localScale = new Vector3 (800f, 800f / aspect, 1f);
		} else {
			imageTex.transform.localScale = new Vector3 (800f * aspect, 800f, 1f);
		}

		float fHafW = imageTex.transform.localScale.x / 2.0f;
		float fHafH = imageTex.transform.localScale.y / 2.0f;
		m_limitRect = new Rect(-fHafW, -fHafH, imageTex.transform.localScale.x, imageTex.transform.localScale.y);

		m_eventHandler = eventHandler;

		tRect.localPosition = m_orgRect;
		tRect.localScale = new Vector3 (256f, 256f, 1f);
		tLeftTop.localPosition = m_orgPosLT;
		tLeftBottom.localPosition = m_orgPosLB;
		tRightTop.localPosition = m_orgPosRT;
		tRightBottom.localPosition =  m_orgPosRB;
		tRect.gameObject.GetComponent<XResizeRect> ().InitLimitRect (m_limitRect);

		CaptureScreen ();
	}

	public void BeginDrag(bool bRect = false)
	{
		// bRect is true when XResizeRect drags the rectangle itself; otherwise its collider stays
		// off until EndDrag(false).
		if (!bRect) {
			tRect.gameObject.collider.enabled = false;
		}
		tLeftTop.GetComponentInChildren<UISprite> ().enabled = false;
		tLeftBottom.GetComponentInChildren<UISprite> ().enabled = false;
		tRightTop.GetComponentInChildren<UISprite> ().enabled = false;
		tRightBottom.GetComponentInChildren<UISprite> ().enabled = false;
	}

	public void EndDrag(bool bRect = false)
	{
		if (!bRect) {
			tRect.gameObject.collider.enabled = true;
		}
		tLeftTop.GetComponentInChildren<UISprite> ().enabled = true;
		tLeftBottom.GetComponentInChildren<UISprite> ().enabled = true;
		tRightTop.GetComponentInChildren<UISprite> ().enabled = true;
		tRightBottom.GetComponentInChildren<UISprite> ().enabled = true;

		// Uses the x scale for both axes, so the handles sit on a square: a rectangle at (0,0)
		// with scale 256 puts them at ±128.
		float halfScale = tRect.localScale.x / 2f;
		float x = tRect.localPosition.x - halfScale;
		float y = tRect.localPosition.y + halfScale;
		float right = tRect.localPosition.x + halfScale;
		float bottom = tRect.localPosition.y - halfScale;

		tLeftTop.localPosition = new Vector3(x, y, 0f);
		tLeftBottom.localPosition = new Vector3(x, bottom, 0f);
		tRightTop.localPosition = new Vector3(right, y, 0f);
		tRightBottom.localPosition = new Vector3(right, bottom, 0f);

		CaptureScreen ();
	}

	public void UpdateRectScale(Vector3 scale)
	{
		Vector3 newScale = tRect.localScale + scale;
		// If either axis falls under 128, both are set to 128, so a delta of -200 on a 256
		// rectangle gives 128, not 56.
		if (newScale.x < 128f || newScale.y < 128f) {
			newScale.x = 128f;
			newScale.y = 128f;
		}
		Vector3 cpos = tRect.localPosition;
		float x = cpos.x - (newScale.x / 2f);
		float y = cpos.y + (newScale.y / 2f);
		float right = cpos.x + (newScale.x / 2f);
		float bottom = cpos.y - (newScale.y / 2f);

		// The new size is applied only if the whole square still fits inside the image bounds;
		// otherwise the scale is left unchanged.
		if (x >= m_limitRect.xMin && y <= m_limitRect.yMax && right <= m_limitRect.xMax && bottom >= m_limitRect.yMin) {
			tRect.localScale = newScale;
		}
	}

	void OnButtonSave()
	{
		Texture2D resTex = CaptureScreen ();
		if (resTex != null) {
			// The handler gets the same texture the preview showed; clearing the preview below
			// without Destroy leaves that texture alive for it.
			m_eventHandler ( resTex );
		}

		m_photoTex = null;
		imageTex.mainTexture = null;
		previewTex.mainTexture = null;

		XDotsManager.GetInstance().ClosePhotoEditor();
	}
	
	void OnButtonCancel()
	{
		m_photoTex = null;
		imageTex.mainTexture = null;
		Destroy (previewTex.mainTexture);
		previewTex.mainTexture = null;
		XDotsManager.GetInstance().ClosePhotoEditor ();
	}

	private Texture2D CaptureScreen()
	{
		// Handle spans become fractions of the image size. Texture pixels start at the
		// bottom-left, so the start uses the bottom-left handle's y. With image scale 800x600, a
		// 1600x1200 photo and handles at ±128, fw is 0.32, px 0.34 and py about 0.287, which gives
		// a start near pixel (544, 344) and a width near 512.
		float fw = (tRightBottom.localPosition.x - tLeftTop.localPosition.x) / imageTex.transform.localScale.x;
		float fh = (tLeftTop.localPosition.y - tRightBottom.localPosition.y) / imageTex.transform.localScale.y;

		float px = (tLeftTop.localPosition.x + imageTex.transform.localScale.x / 2.0f) / imageTex.transform.localScale.x;
		float py = (tLeftBottom.localPosition.y + imageTex.transform.localScale.y / 2.0f) / imageTex.transform.localScale.y;

		Debug.Log ("image size : " + m_photoTex.width + ", " + m_photoTex.height);
		Debug.Log ("image scale : " + imageTex.transform.localScale);

		Debug.Log ("px: " + px + ", py: " + py + ", fwidth: " + fw + ", fheight: " + fh);

		int width = (int)(m_photoTex.width * fw);
		int height = (int)(m_photoTex.height * fh);

		int x = (int)(m_photoTex.width * px);
		int y = (int)(m_photoTex.height * py);

		Debug.Log ("step1 >> x: " + x + ", y: " + y + ", width: " + width + ", height: " + height);

		// 보정1
		if (x < 0 || y < 0) {
			int disx = Mathf.Abs ( (x >= 0) ? 0 : x );
			int disy = Mathf.Abs ( (y >= 0) ? 0 : y );
			if (disx > disy) {
				x += disx;
				y += disx;
			} else {
				x += disy;
				y += disy;
			}
		}

		// 보정2
		if (x + width > m_photoTex.width || y + height > m_photoTex.height) {
			float disx = (x + width - m_photoTex.width);
			float disy = (y + height - m_photoTex.height);
			int realDisX = (int)Mathf.Abs( (disx <= 0) ? 0f : disx );
			int realDisY = (int)Mathf.Abs( (disy <= 0) ? 0f : disy );
			if (realDisX > realDisY) {
				width -= realDisX;
				height -= realDisX;
			} else {
				width -= realDisY;
				height -= realDisY;
			}
		}

		Debug.Log ("step2 >> x: " + x + ", y: " + y + ", width: " + width + ", height: " + height);

		// Otherwise no texture is made and null is returned, and OnButtonSave then skips the
		// handler.
		if (x >= 0 && y >= 0 && width > 0 && height > 0 &&
				x + width <= m_photoTex.width && y + height <= m_photoTex.height) {
			Color[] pixels = m_photoTex.GetPixels (x, y, width, height);
			Texture2D resTex = new Texture2D (width, height, m_photoTex.format, false);
			resTex.SetPixels (pixels);
			resTex.Apply ();
			Destroy (previewTex.mainTexture);
			previewTex.mainTexture = resTex;
			return resTex;
		}

		return null;
	}
}
