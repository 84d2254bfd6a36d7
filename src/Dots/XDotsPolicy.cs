using UnityEngine;

public class XDotsPolicy : XDots
{
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown (KeyCode.Escape) && !XDotsManager.GetInstance().inputWait.isWait)
		{
			OnButtonBack();
		}
	}

	void OnButtonBack()
	{
		XDotsManager.GetInstance ().CloseDots (gameObject);
	}
}
