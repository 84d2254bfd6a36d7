/// <summary>
/// Builds the client's endpoint addresses: asset and data-file URLs from AssetBundelURL and
/// server-script URLs from ServerURL, each chosen by ZGameApp.bTestServer. The two properties read
/// the flag on every access. The static string fields concatenate their values once, at type
/// initialization, which happens no later than the first read of any of those fields. Those fields
/// therefore keep whichever server the flag selected at that moment, and a later change of the flag
/// does not update them. Because AssetBundelURL and ServerURL are properties rather than fields,
/// every initializer can use them wherever it appears in the class.
/// </summary>
public static class ZGameURL
{
	#region URL
	/// <summary>
	/// Files on the asset server: the version list, the data bundle, and the music, recommendation
	/// and artist lists.
	/// </summary>
	public static string VersionURL = AssetBundelURL + "stum.xml";
	public static string GameDataAssetURL = AssetBundelURL + "DATA.unity3d";

	public static string MusicDataURL = AssetBundelURL + "musicdata.xml";
	public static string RecommnedMusicDataURL = AssetBundelURL + "recommend.xml";
	public static string ArtistDataURL = AssetBundelURL + "artistdata.xml";

	/// <summary>
	/// These three do not depend on the test-server flag.
	/// </summary>
	public static string MusicPathURL = "https://ssproxy.ucloudbiz.olleh.com/v1/AUTH_YOUR_ACCOUNT_ID/StumMusic/";
	public static string StumDownURL = "http://www.download-site.example/down";
	public static string StumAppStoreURL = "market://details?id=YOUR_PACKAGE_NAME";

	/// <summary>
	/// Read from ZGameApp on each access.
	/// </summary>
	public static bool isTestServer 
	{
		get { return ZGameApp.bTestServer; }
	}

	/// <summary>
	/// Test mode uses a separate asset folder over plain HTTP; the live folder uses HTTPS.
	/// </summary>
	public static string AssetBundelURL
	{
		get
		{
			if (isTestServer)
				return "http://ssproxy.ucloudbiz.olleh.com/v1/AUTH_YOUR_ACCOUNT_ID/TestAndroidAsset/";
			return "https://ssproxy.ucloudbiz.olleh.com/v1/AUTH_YOUR_ACCOUNT_ID/StumAndroidAsset43/";
		}
	}

	/// <summary>
	/// Both choices use the same port; test mode points at a different host.
	/// </summary>
	public static string ServerURL
	{
		get
		{
			if (isTestServer)
				return "http://test.game-server.example:39520";
			return "http://game-server.example:39520";
		}
	}

	/// <summary>
	/// Registration, login and profile scripts sit under the dots and stum paths, each fixed at
	/// type initialization like the fields above.
	/// </summary>
	public static string RegisterURL = ServerURL + "/dots/register.php";
	public static string CheckIDURL = ServerURL + "/dots/register_check_name.php";
	public static string CheckPWURL = ServerURL + "/dots/register_check_passwd.php";
	public static string CheckEmailURL = ServerURL + "/dots/register_check_email.php";
	public static string CheckNicknameURL = ServerURL + "/dots/register_check_nickname.php";
	/// <summary>
	/// ReqLogin posts here without a session cookie.
	/// </summary>
	public static string LoginURL = ServerURL + "/stum/login.php";
	public static string FindIDURL = ServerURL + "/dots/login_find_name.php";
	public static string FindPWURL = ServerURL + "/dots/login_find_passwd.php";
	public static string PositionURL = ServerURL + "/dots/position.php";
	public static string UserPhotoURL = ServerURL + "/dots/image.php";
	public static string DotsPhotoUploadURL = ServerURL + "/dots/image_add.php";
	public static string DotsPhotoChangeURL = ServerURL + "/dots/image_select.php";
	public static string DotsPhotoSlotURL = ServerURL + "/dots/image_slot.php";
	/// <summary>
	/// Music ranking, favourites, play, result, replay and statistics scripts under stum.
	/// </summary>
	public static string MusicTopRankURL = ServerURL + "/stum/top_music.php";
	public static string MusicTotalRankURL = ServerURL + "/stum/ranking_music.php";
	public static string MusicFriendRankURL = ServerURL + "/stum/friend_music.php";
	public static string MusicBestScoreURL = ServerURL + "/stum/bestscore.php";
	public static string PopularMusicURL = ServerURL + "/stum/popular_music.php";
	public static string FavoriteFriendURL = ServerURL + "/stum/favorites_friend.php";
	public static string FavoriteAddURL = ServerURL + "/stum/favorites_add.php";
	public static string FavoriteDelURL = ServerURL + "/stum/favorites_delete.php";
	public static string ReqPlayURL = ServerURL + "/stum/play.php";
	public static string ResultURL = ServerURL + "/stum/saveresult.php";
	public static string ReplayAddURL = ServerURL + "/stum/replay_add.php";
	public static string ReplayURL = ServerURL + "/stum/replay.php";
	public static string ReqWeekRecordURL = ServerURL + "/stum/weekrecord.php";
	public static string RankingURL = ServerURL + "/stum/ranking.php";
	public static string RankingUserURL = ServerURL + "/stum/ranking_user.php";
	public static string RankingFriendScoreURL = ServerURL + "/stum/friend_score.php";
	public static string RankingDateURL = ServerURL + "/stum/ranking_date.php";
	public static string StatInfoURL = ServerURL + "/stum/stat_info.php";
	public static string AttendURL = ServerURL + "/stum/attend.php";

	/// <summary>
	/// Profile and account-setting scripts under dots, plus the energy script under stum.
	/// </summary>
	public static string DotsUserInfoURL = ServerURL + "/dots/user_info.php";
	public static string DotsFriendInfoURL = ServerURL + "/dots/friend_info.php";
	public static string DotsAccountInfoURL = ServerURL + "/dots/account.php";
	public static string DotsChangeStatusURL = ServerURL + "/dots/change_message.php";
	public static string ChangePasswdURL = ServerURL + "/dots/change_passwd.php";
	public static string ChangeEmailURL = ServerURL + "/dots/change_email.php";
	public static string EmailcertResendURL = ServerURL + "/dots/emailcert_resend.php";
	public static string DotsChangeInfoURL = ServerURL + "/dots/change_info.php";
	public static string EnergyInfoURL = ServerURL + "/stum/energy.php";

	/// <summary>
	/// Friend list, follower, friend search and invitation scripts.
	/// </summary>
	public static string DotsFriendURL = ServerURL + "/dots/friend.php";
	public static string DotsFriendAddURL = ServerURL + "/dots/friend_add.php";
	public static string DotsFriendDeleteURL = ServerURL + "/dots/friend_delete.php";
	public static string DotsFriendFollowerURL = ServerURL + "/dots/follower.php";
	public static string DotsFriendFindIDURL = ServerURL + "/dots/friend_find_nickname.php";
	public static string DotsFriendFindPhoneURL = ServerURL + "/dots/friend_find_phone.php";
	public static string DotsFriendFindPositionURL = ServerURL + "/dots/friend_find_position.php";
	public static string DotsFriendFindRecommendURL = ServerURL + "/dots/friend_find_recommend.php";
	public static string DotsInviteEmailURL = ServerURL + "/dots/invite_email.php";

	/// <summary>
	/// Shop validation and purchase, coupons, skill changes and recommender scripts.
	/// </summary>
	public static string ShopValidateURL = ServerURL + "/stum/shop_validate.php";
	public static string ShopPurchaseURL = ServerURL + "/stum/shop_purchase.php";
	public static string CouponURL = ServerURL + "/stum/coupon.php";
	public static string SkillUpURL = ServerURL + "/stum/skillup.php";
	public static string SkillInitURL = ServerURL + "/stum/skillinit.php";
	public static string RecommanderPublishURL = ServerURL + "/stum/recommander_publish.php";
	public static string RecommanderRequestURL = ServerURL + "/stum/recommander_request.php";
	public static string RecommanderConfirmURL = ServerURL + "/stum/recommander_confirm.php";

	/// <summary>
	/// Notice list and marking notices as read.
	/// </summary>
	public static string NoticeURL = ServerURL + "/stum/notice.php";
	public static string NoticeReadURL = ServerURL + "/stum/notice_read.php";

	/// <summary>
	/// Mailbox list and confirmation.
	/// </summary>
	public static string MailBoxURL = ServerURL + "/stum/mailbox.php";
	public static string MailBoxConfirmURL = ServerURL + "/stum/mailbox_confirm.php";

	/// <summary>
	/// Phone certification request and confirmation.
	/// </summary>
	public static string PhoneCertRequestURL = ServerURL + "/dots/phonecert_request.php";
	public static string PhoneCertConfirmURL = ServerURL + "/dots/phonecert_confirm.php";

	public static string InquireURL = ServerURL + "/dots/inquire.php";

	public static string DotsWithdrawURL = ServerURL + "/dots/withdraw_request.php";

	/// <summary>
	/// Like every field here, keeps the server chosen when the type was initialized.
	/// </summary>
	public static string LogoutURL = ServerURL + "/dots/logout.php";

	#endregion
}
