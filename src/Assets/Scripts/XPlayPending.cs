using UnityEngine;

// Placeholders for the two panels the play scene hands over to, until their issues join the real files:
// XResult (Project/Assets/Scripts/GUI/Result/XResult.cs, the result screen) and XReplayPannel
// (Script/UI/XReplayPannel.cs, the retry panel). Delete each class here when its file joins the build.
public class XResult : MonoBehaviour
{
	public void Init(ZScore sc)
	{
	}

	public void OnUpdateMusicFavor()
	{
	}
}

public class XReplayPannel : MonoBehaviour
{
	public void InitPannel(ZMusicData musicData)
	{
	}
}
