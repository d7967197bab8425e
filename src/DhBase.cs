namespace Zensator.DinoHatchery
{
	/// <summary>
	/// Audio clip names handed to JSoundManager; each must match a loaded clip name exactly.
	/// </summary>
	public class DhBase
	{
		/// <summary>
		/// 메인 BGM
		/// </summary>
		public const string LobbyBGMName = "Casual Game Music 01";

		/// <summary>
		/// 메인 BGM
		/// </summary>
		public const string InGameBGMName = "Casual Game Music 03";

		/// <summary>
		/// 정답 사운드
		/// </summary>
		public const string AnswerSoundFileName = "CorrectAnswer2";

		/// <summary>
		/// 버튼 사운드
		/// </summary>
		public const string ButtonClickSoundFileName = "ButtonClick";

		/// <summary>
		/// 아이템 사운드
		/// </summary>
		public const string ItemClickSoundFileName = "ItemClick";

		/// <summary>
		/// 반전 블럭 사운드
		/// </summary>
		public const string ReverseBlockSoundFileName = "ReverseBlock";

		/// <summary>
		/// 잘못된 블럭 사운드
		/// </summary>
		public const string WrongBlockSoundFileName = "WrongBlock";

		/// <summary>
		/// 시작 사운드
		/// </summary>
		public const string StartSoundFileName = "Start";

		/// <summary>
		/// 카운트다운 사운드
		/// </summary>
		public const string CountDownSoundFileName = "CountDown";
	}
}
