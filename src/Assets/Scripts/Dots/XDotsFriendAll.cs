using UnityEngine;

public class XDotsFriendAll : MonoBehaviour {
	public UILabel labelCount;
	// Use this for initialization
	void Awake() {
	}
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
	}
	
	void InitItem(int count)
	{
		// Writes count into the fixed label text; for example, 12 ends it with "(12명)".
		labelCount.text = string.Format("전체보기 ({0}명)", count);
	}
}
