using UnityEngine;

// Placeholder for the retry panel the play scene hands over to, until its issue joins the real file:
// XReplayPannel (Script/UI/XReplayPannel.cs). Delete this file when it joins the build.
public class XReplayPannel : MonoBehaviour
{
	public void InitPannel(ZMusicData musicData)
	{
	}
}
