/*
 * Drives the lobby screen: login, grade, stage and sub-stage popups wired to UI buttons, ending in
 * a fade into the main-game scene. Choices are written into the static Grade, Stage and SubStage
 * of DhNetDataCenter. Most handlers play the click effect, then use _isSelect as a lock: it is set
 * when a choice is taken and cleared in a callback JScheduler runs 0.3 s later, so taps in that
 * window are ignored. A stage number read from the page URL at Start lets grade selection jump
 * straight to the sub-stage list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Newtonsoft.Json;

namespace Zensator.DinoHatchery
{
	public class DhScene_Lobby : JScene
	{
		public static DhScene_Lobby Instance;

		[Serializable]
		public class NSetting
		{
			public GameObject Popup_Login;
			public GameObject Popup_GradeSelect;
			public GameObject Popup_StageSelect;
			public GameObject Popup_SubStageSelect;
			public GameObject Popup_Infomation;
			public GameObject Popup_ComingSoon;
			public GameObject Popup_Tutorial;

			/// <summary>
			/// Hides every popup; only Popup_Tutorial may be unassigned, so it alone is
			/// null-checked.
			/// </summary>
			public void closePopups()
			{
				Popup_Login.SetActive(false);
				Popup_GradeSelect.SetActive(false);
				Popup_StageSelect.SetActive(false);
				Popup_SubStageSelect.SetActive(false);
				Popup_Infomation.SetActive(false);
				Popup_ComingSoon.SetActive(false);
				if (null != Popup_Tutorial)
				{
					Popup_Tutorial.SetActive(false);
				}
			}
		}
		[Serializable]
		public class NLoginInfo
		{
			public InputField Id;
			public InputField Password;
			public InputField.ContentType PasswordContentType;

			/// <summary>
			/// Empties both fields and puts the password field back into masked mode, so an earlier
			/// visibility toggle does not carry over.
			/// </summary>
			public void Reset()
			{
				Id.text = "";
				Password.text = "";
				PasswordContentType = InputField.ContentType.Password;
				Password.contentType = PasswordContentType;
			}
		}
		[Serializable]
		public class NSubStage
		{
			public Text StageTitle;
			/// <summary>
			/// Sized to MaxSubStage (9); the selection loops index it 0 to 8 and need every slot
			/// filled.
			/// </summary>
			public DhSubStageInfo[] StageInfos = new DhSubStageInfo[DhNetDataCenter.MaxSubStage];
		}
		public NSetting		Setting		= new NSetting();
		public NLoginInfo	LoginInfo	= new NLoginInfo();
		public NSubStage	SubStage	= new NSubStage();

		private bool _isSelect = false;
		/// <summary>
		/// Once true, OnClick_GameStart skips the tutorial popup; it is set after the first showing
		/// and never cleared in this class.
		/// </summary>
		public bool _skipTutorial = false;
		/// <summary>
		/// When true, going back while grade select is already open also resets Stage to 0, one
		/// time.
		/// </summary>
		public bool isLoginFirst = false;

		public void Awake()
		{
			Instance = this;
			// Awake clears the selection before Start assigns Stage from the URL, so the URL value
			// is the one that remains.
			DhNetDataCenter.ResetStageInfo();
		}

		public void Start()
		{
			DhNetDataCenter.Stage = JUtil.GetStageInUrl();
		}

		public override void OnEnable()
		{
			JSoundManager.Instance.PlayBGM(DhBase.LobbyBGMName, true);
			base.OnEnable();
			// Re-enabling the lobby releases the click lock, which OnClick_SubStageSelect leaves
			// set through the scene change.
			_isSelect = false;
		}
		
		public override void OnDisable()
		{
			Setting?.closePopups();
			base.OnDisable();
		}
		public void OnClick_OpenInfomation()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (!Setting.Popup_Infomation.activeSelf)
			{
				var script_info = Setting.Popup_Infomation.GetComponent<DhInformation>();
				if (null != script_info)
				{
					script_info.Init();
				}
				Setting.Popup_Infomation.SetActive(true);
			}
		}
		public void OnClick_InfoClose()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (Setting.Popup_Infomation.activeSelf)
			{
				Setting.Popup_Infomation.SetActive(false);
			}
		}
		public void Onclick_OpenRank()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);

			DhRoot.Instance.Scene_Rank.gameObject.SetActive(true);
			DhRoot.Instance.Scene_Rank.initButton(true);
		}
		public void OnClick_GameStart()
		{
			// Without a login, the call only starts NetworkManager.Login, and the player must tap
			// again afterwards.
			if (!NetworkManager.isLogin)
			{
				NetworkManager.Login();
				return;
			}

			LoginInfo.Reset();
			if (!_skipTutorial)
			{
				if (null != Setting.Popup_Tutorial)
				{
					Setting.Popup_Tutorial.SetActive(true);
				}
				_skipTutorial = true;
			}
			if (!Setting.Popup_GradeSelect.activeSelf)
			{
				Setting.Popup_GradeSelect.SetActive(true);
			}
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
		}

		public void OnClick_EndGame()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			Application.Quit();
		}
		public void OnClick_ComingSoon(bool isOpen)
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (isOpen)
			{
				if (!Setting.Popup_ComingSoon.activeSelf)
				{
					Setting.Popup_ComingSoon.SetActive(true);
				}
			}
			else
			{
				if (Setting.Popup_ComingSoon.activeSelf)
				{
					Setting.Popup_ComingSoon.SetActive(false);
				}
			}
		}

		public void OnClick_GradeSelect(int grade)
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (_isSelect)
				return;
			_isSelect = true;
			switch (grade)
			{
				case 3:
					DhNetDataCenter.Grade = eGrade.Es3;
					break;
				case 4:
					DhNetDataCenter.Grade = eGrade.Es4;
					break;
				case 5:
					DhNetDataCenter.Grade = eGrade.Es5;
					break;
				case 6:
					DhNetDataCenter.Grade = eGrade.Es6;
					break;
				default:
					DhNetDataCenter.Grade = eGrade.Es3;
					break;
			}
			JScheduler.Instance.Schedule(0.3f, () =>
			{
				_isSelect = false;
				Setting.Popup_GradeSelect.SetActive(false);
				// Stage 0 or less means no URL stage, so stage select opens; otherwise sub-stages
				// load directly, e.g. Stage 2 reads StageInfos[(int)Grade, 1, 0..8].
				if (DhNetDataCenter.Stage <= 0)
				{
					Setting.Popup_StageSelect.SetActive(true);
				}
				else
				{
					for (int ii = 0; ii < DhNetDataCenter.MaxSubStage; ii++)
					{
						SubStage.StageInfos[ii].InitInfo(DhNetDataCenter.StageInfos[(int)DhNetDataCenter.Grade, (DhNetDataCenter.Stage - 1), ii]);
					}
					Setting.Popup_SubStageSelect.SetActive(true);
				}
			});
		}
		public void OnClick_LobbyBack()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (Setting.Popup_StageSelect.activeSelf)
			{
				Setting.Popup_StageSelect.SetActive(false);
			}
		}

		public void OnClick_StageSelect(int stage)
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (_isSelect)
				return;
			_isSelect = true;
			DhNetDataCenter.Stage = stage;
			// Sub-stage slots are filled at once, before the delayed popup swap, from zero-based
			// row Stage - 1.
			for (int ii = 0; ii < DhNetDataCenter.MaxSubStage; ii++)
			{
				SubStage.StageInfos[ii].InitInfo(DhNetDataCenter.StageInfos[(int)DhNetDataCenter.Grade, (DhNetDataCenter.Stage - 1), ii]);
			}
			JScheduler.Instance.Schedule(0.3f, () =>
			{
				_isSelect = false;
				Setting.Popup_StageSelect.SetActive(false);
				if (!Setting.Popup_SubStageSelect.activeSelf)
				{
					Setting.Popup_SubStageSelect.SetActive(true);
				}
			});

		}

		public void OnClick_SubStageSelect(int stage)
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (_isSelect)
				return;
			// The lock is not released here; it stays set through the fade, so no second scene
			// change can start until OnEnable resets it.
			_isSelect = true;
			DhNetDataCenter.SubStage = stage;

			// DOKill(true) completes any fade still running on the shared image, so the new fade
			// starts from that end state.
			JWindowManager.Instance._fade_image.DOKill(true);
			// The main-game scene is loaded only after the fade reaches full opacity.
			JWindowManager.Instance._fade_image.DOFade(1, 1f).SetEase(Ease.InCirc).onComplete += () =>
			{
				JSceneManager.Instance.ChangeScene<DhScene_MainGame>().WrapErrors();
			};

		}

		public void OnClick_GradeSelectBack()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (_isSelect)
				return;
			_isSelect = true;
			// In the delayed callback, grade select reopens with Stage reset to 0 if it was
			// closed; if it was open, Stage resets only while isLoginFirst is set.
			JScheduler.Instance.Schedule(0.3f, () =>
			{
				_isSelect = false;
				Setting.Popup_StageSelect.SetActive(false);
				if (!Setting.Popup_GradeSelect.activeSelf)
				{
					DhNetDataCenter.Stage = 0;
					Setting.Popup_GradeSelect.SetActive(true);
				}
				else
				{
					if (isLoginFirst)
					{
						DhNetDataCenter.Stage = 0;
						isLoginFirst = false;
					}
				}
			});
		}

		public void OnClick_StageSelectBack()
		{
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
			if (_isSelect)
				return;
			_isSelect = true;
			JScheduler.Instance.Schedule(0.3f, () =>
			{
				_isSelect = false;
				Setting.Popup_SubStageSelect.SetActive(false);
				if (!Setting.Popup_StageSelect.activeSelf)
				{
					Setting.Popup_StageSelect.SetActive(true);
				}
			});
		}

		public async void OnClick_Login()
		{
			Debug.Log("OnClick_Login");
			// Stores the typed credentials in the shared user record and marks the session as
			// non-guest.
			DhNetDataCenter.User.UserID = LoginInfo.Id.text;
			DhNetDataCenter.User.Password = LoginInfo.Password.text;
			DhNetDataCenter.IsGuest = false;
			await new WaitForSeconds(0.5f);
		}
		public void OnClick_GuestLogin()
		{
			// Guest mode closes the login popup and goes straight to grade selection without
			// touching User.
			DhNetDataCenter.IsGuest = true;
			if (Setting.Popup_Login.activeSelf)
			{
				Setting.Popup_Login.SetActive(false);
			}
			if (!Setting.Popup_GradeSelect.activeSelf)
			{
				Setting.Popup_GradeSelect.SetActive(true);
			}
			JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
		}


		public void OnClick_ChangePasswordContentType(bool useChange)
		{
			if (useChange == false)
				return;

			// Flips between masked Password and plain Standard; ForceLabelUpdate redraws the text
			// so the change shows at once.
			LoginInfo.PasswordContentType = ((InputField.ContentType.Password == LoginInfo.PasswordContentType) ?
				(InputField.ContentType.Standard) : InputField.ContentType.Password);

			LoginInfo.Password.contentType = LoginInfo.PasswordContentType;
			LoginInfo.Password.ForceLabelUpdate();
		}
		public void OnClick_SignUp()
		{
			Debug.Log("OnClick_SignUp");
		}

		public void OnClick_FindUserInfo()
		{
			Debug.Log("OnClick_FindUserInfo");
		}
	}
}
