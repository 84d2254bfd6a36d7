/*
 * Fills the box's labels and buttons and stores a callback; a button press hides the box and calls
 * it with true for positive, false for negative.
 */
using UnityEngine;

// 확인 / 취소 메시지 창
public class XMessageBox : MonoBehaviour
{
	public UILabel labelDesc;
	public UILabel labelPositive;
	public UILabel labelNegative;
	public GameObject positiveButton;
	public GameObject negativeButton;

	System.Action<bool> m_eventHandle;

	public void MessageBox(string desc, string positive, string negative, System.Action<bool> eventHandle)
	{
		labelDesc.text = desc;
		labelPositive.text = positive;
		positiveButton.SetActive(true);

		// A null or empty negative text hides the second button.
		bool bNegative = !string.IsNullOrEmpty(negative);
		negativeButton.SetActive(bNegative);
		if (bNegative)
			labelNegative.text = negative;

		m_eventHandle = eventHandle;
	}

	void OnButtonPositive()
	{
		Close(true);
	}

	void OnButtonNegative()
	{
		Close(false);
	}

	void Close(bool bOK)
	{
		gameObject.SetActive(false);
		// Clearing before the call lets a handler that opens a new box keep its new callback.
		System.Action<bool> handle = m_eventHandle;
		m_eventHandle = null;
		if (handle != null)
			handle(bOK);
	}
}
