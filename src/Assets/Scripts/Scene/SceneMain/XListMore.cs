using UnityEngine;

public class XListMore : MonoBehaviour {
	public GameObject loadingObj;
	public GameObject moreObj;

	// Use this for initialization
	void Awake () {
	
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Each enable shows the "more" button again, not the loading indicator.
	/// </summary>
	void OnEnable() {
		loadingObj.SetActive( false );
		moreObj.SetActive( true );
	}

	void OnDisable() {
	}

	void OnButtonMore() {
		loadingObj.SetActive(true);
		loadingObj.BroadcastMessage("Reset");
		moreObj.SetActive(false);
	}
}
