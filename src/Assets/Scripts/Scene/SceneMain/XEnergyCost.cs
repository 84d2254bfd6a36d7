using UnityEngine;

// 에너지 소모 이펙트: 사용한 에너지 아이콘 위치(null 이면 제자리)에서 재생한다.
public class XEnergyCost : MonoBehaviour
{
	public void InitPos(Transform target)
	{
		if (target != null)
			transform.position = target.position;

		// Reset before Play so a reused effect always restarts the scale tween from its first
		// frame.
		TweenScale tween = GetComponent<TweenScale>();
		tween.Reset();
		tween.Play(true);
	}
}
