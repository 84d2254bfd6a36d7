// Faults that the lobby jobs showed when run again from the start.
using GameServer;
using Xunit;
using Record = GameServer.Record;
using static MusicTests;

/// <summary>
/// Checks that the friend ranking lists the entered player above a friend and still shows the
/// my-rank button while the player leads.
/// </summary>
public class LobbyRunTests
{
	public LobbyRunTests()
	{
		Fresh();
	}

	[Fact]
	public void The_friend_ranking_offers_my_rank_also_when_I_lead_my_friends()
	{
		User pal = Other("pal", 101, 100);
		Enter("leader", u => { u.Records[101] = new Record { Score = 900 }; u.Friends.Add(pal.Uid); });
		Game.Play("tap Main/mainPannel/rankBtn", "tap Main/rankPanel/tabs/tabFriend");
		// Names come out in rank order, so the leader's 900 on song 101 must place it first.
		Assert.Equal(new[] { "LEADER", "PAL" }, Labels("Main/rankPanel/rankList", "textName"));
		Assert.True(Game.Shown("Main/rankPanel/myRankButton"));
	}
}
