using UnityEngine;

// 슬라이드 노트의 링 (XSlideNote 의 ringPrefab): 첫 키의 링과 키 사이 링크의 링.
public class XSlideRing : MonoBehaviour
{
	UISprite m_sprite;

	void Awake()
	{
		m_sprite = GetComponent<UISprite>();
	}

	// the ring on the slide's first key
	public void InitRing(float linkTime, ZLinkData linkData)
	{
		transform.localPosition = XDecideRing.GetDecidePos(linkData.iKey);
		m_sprite.color = Color.white;
	}

	// the ring half way along a link, in the colour half way from start to end
	public void InitRing(ZLinkData from, ZLinkData to, Color start, Color end)
	{
		transform.localPosition = Vector3.Lerp(XDecideRing.GetDecidePos(from.iKey), XDecideRing.GetDecidePos(to.iKey), 0.5f);
		m_sprite.color = Color.Lerp(start, end, 0.5f);
	}

	public void SetMissNote()
	{
		m_sprite.color = Color.gray;
	}

	public void ResetRing()
	{
		gameObject.SetActive(false);
	}
}
