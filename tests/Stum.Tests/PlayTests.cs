// P1-P13: the Play scene from the start's scene table, with the song set up as the play panel does.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PlayTests
{
	readonly ITestOutputHelper m_Out;
	public PlayTests(ITestOutputHelper o)
	{
		m_Out = o;
		Game.Start();
		Game.Login();
		Game.LoadCatalogue();
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(101));
	}

	// loads the scene and runs frames until the song starts (XNoteManager.currentTime 0)
	static void Load(string scene = "Play")
	{
		Scenes.Register();
		PlayerLoop.LoadScene(scene);
		do PlayerLoop.Frame(); while (XPlayManager.instance != null && XPlayManager.instance.IsInvoking("GameStart") || !Game.Shown(scene + "/objGamePlay"));
	}

	[Fact]
	public void Explore()
	{
		Load();
		foreach (ZNoteData n in ZGameMusic.CurMusic.noteTrack.m_NoteList) if (n.IsSound()) m_Out.WriteLine(n.fPlayTime + " " + n.iData + " " + ZGameMusic.CurMusic.noteTrack.GetSound(n.iData)?.name);
		m_Out.WriteLine(Game.Play("wait 0.1", "press Play/noteManager/RingNotePrefab(Clone)[1]", "press Play/noteManager/RingNotePrefab(Clone)[2]", "wait 0.05", "show Play/objGamePlay/playStatus/comboEffect", "show Play/noteManager"));
		AudioSource a = Game.Find("Play/objVisualizer").audio;
		m_Out.WriteLine(a.clip?.name + " " + a.isPlaying + " " + a.time);
	}
}
