/*
 * xUnit tests that drive the lobby through Game's text commands. They check which popups are open,
 * the values written to DhNetDataCenter, the handler names logged, and the sound settings. Each
 * test builds its own Game, which reloads the scene and resets the static data center and log
 * lists. Timed delays are checked on both sides of the wait: a list is still closed after 0.2
 * seconds and open after 0.4.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zensator;
using Zensator.DinoHatchery;

namespace Tests
{
    /// <summary>
    /// xUnit does not run test classes in the same named collection in parallel. That matters here
    /// because Game's log lists and DhNetDataCenter are static and shared.
    /// </summary>
    [Collection("Game")]
    public class LobbyTests
    {
        [Fact]
        public void GameStartWithoutSignInOpensTheLoginPopup()
        {
            var game = new Game();
            game.Run("click DhScene_Lobby OnClick_GameStart");

            // Without a sign-in, GameStart is expected to show the login popup instead of the
            // grade list.
            Assert.True(game.Popups.Popup_Login.activeSelf);
            Assert.False(game.Popups.Popup_GradeSelect.activeSelf);
        }

        [Fact]
        public void LoginFormHidesOrShowsThePasswordAndRecordsWhatWasTyped()
        {
            var game = new Game();
            var password = game.Lobby.LoginInfo.Password;
            game.Run("click DhScene_Lobby OnClick_GameStart", "type Id kim01", "type Password abc");
            // The password is masked with one star per typed character, so "abc" shows as three
            // stars.
            Assert.Equal("***", password.shownText);

            // The same argument, true, gives opposite results on successive calls, so this button
            // toggles the masking rather than setting it.
            game.Run("click DhScene_Lobby OnClick_ChangePasswordContentType true");
            Assert.Equal("abc", password.shownText);
            game.Run("click DhScene_Lobby OnClick_ChangePasswordContentType true");
            Assert.Equal("***", password.shownText);

            // After Login, SignUp and FindUserInfo, the typed ID and password are expected in
            // DhNetDataCenter.User and the login popup stays open. Logs must hold exactly those
            // three handler names, in click order, with no other Log-level messages.
            game.Run("click DhScene_Lobby OnClick_Login", "wait 1", "click DhScene_Lobby OnClick_SignUp", "click DhScene_Lobby OnClick_FindUserInfo");
            Assert.Equal(("kim01", "abc"), (DhNetDataCenter.User.UserID, DhNetDataCenter.User.Password));
            Assert.True(game.Popups.Popup_Login.activeSelf);
            Assert.Equal(new[] { "OnClick_Login", "OnClick_SignUp", "OnClick_FindUserInfo" }, Game.Logs);
            game.NoErrors();
        }

        [Fact]
        public void GuestLoginClosesTheLoginAndOpensTheGradeList()
        {
            var game = new Game();
            game.Run("click DhScene_Lobby OnClick_GameStart", "click DhScene_Lobby OnClick_GuestLogin");

            Assert.False(game.Popups.Popup_Login.activeSelf);
            Assert.True(game.Popups.Popup_GradeSelect.activeSelf);
        }

        [Fact]
        public void InformationShowsTheGuestSampleOrTheUserAndCloses()
        {
            var game = new Game();
            var info = game.Popups.Popup_Infomation.GetComponent<DhInformation>();
            game.Run("click DhScene_Lobby OnClick_GameStart", "type Id kim01", "click DhScene_Lobby OnClick_Login", "wait 1");
            // The name is set directly on the signed-in user, so Information should show it. After
            // a guest login, the same popup shows a fixed sample name instead.
            DhNetDataCenter.User.UserName = "이영수";
            game.Run("click DhScene_Lobby OnClick_OpenInfomation");
            Assert.True(game.Popups.Popup_Infomation.activeSelf);
            Assert.Equal("이영수", info.Name.text);

            game.Run("click DhScene_Lobby OnClick_InfoClose");
            Assert.False(game.Popups.Popup_Infomation.activeSelf);

            game.Run("click DhScene_Lobby OnClick_GuestLogin", "click DhScene_Lobby OnClick_OpenInfomation");
            Assert.Equal("김철수", info.Name.text);
            game.NoErrors();
        }

        [Fact]
        public void GradeAndStageOpenTheNineSubStagesAfterTheirDelay()
        {
            var game = new Game();
            // 0.2 seconds after the grade click the stage list is still closed; after another 0.2
            // it is open and the grade list is closed.
            game.Run("click DhScene_Lobby OnClick_GuestLogin", "click DhScene_Lobby OnClick_GradeSelect 4", "wait 0.2");
            Assert.False(game.Popups.Popup_StageSelect.activeSelf);
            game.Run("wait 0.2");
            Assert.True(game.Popups.Popup_StageSelect.activeSelf);
            Assert.False(game.Popups.Popup_GradeSelect.activeSelf);

            game.Run("click DhScene_Lobby OnClick_StageSelect 2", "wait 0.4");
            // Grade 4 is stored as Es4 and the stage number is stored as clicked.
            Assert.Equal(eGrade.Es4, DhNetDataCenter.Grade);
            Assert.Equal(2, DhNetDataCenter.Stage);
            Assert.True(game.Popups.Popup_SubStageSelect.activeSelf);
            Assert.False(game.Popups.Popup_StageSelect.activeSelf);
            // For a fresh user, every sub-stage button should be clickable and every star should
            // have the default color.
            Assert.All(game.Lobby.SubStage.StageInfos, info =>
            {
                Assert.True(info.Button.interactable);
                Assert.All(info.StarImages, star => Assert.Equal(DhSubStageInfo.DefaultStarColor, star.color));
            });
            game.NoErrors();
        }

        [Fact]
        public void ASecondSelectionWithinTheDelayIsIgnored()
        {
            var game = new Game();
            // The grade 6 click arrives before the first selection's delay ends, so Es5 is kept.
            // The stage clicks below check the same rule: 2 is kept and 5 is ignored.
            game.Run("click DhScene_Lobby OnClick_GuestLogin", "click DhScene_Lobby OnClick_GradeSelect 5", "click DhScene_Lobby OnClick_GradeSelect 6", "wait 0.4");
            Assert.Equal(eGrade.Es5, DhNetDataCenter.Grade);

            game.Run("click DhScene_Lobby OnClick_StageSelect 2", "click DhScene_Lobby OnClick_StageSelect 5", "wait 0.4");
            Assert.Equal(2, DhNetDataCenter.Stage);
        }

        [Fact]
        public void AGradeOutsideThreeToSixFallsBackToGradeThree()
        {
            var game = new Game();
            // 9 lies outside three to six, so the grade falls back to Es3 and the stage list still
            // opens.
            game.Run("click DhScene_Lobby OnClick_GuestLogin", "click DhScene_Lobby OnClick_GradeSelect 9", "wait 0.4");

            Assert.Equal(eGrade.Es3, DhNetDataCenter.Grade);
            Assert.True(game.Popups.Popup_StageSelect.activeSelf);
        }

        [Fact]
        public void BackButtonsReturnToTheListBefore()
        {
            var game = new Game();
            game.ChooseStage(3, 1);
            // Going back from the sub-stages reopens the stage list. Going back again reopens the
            // grade list and resets Stage to 0.
            game.Run("click DhScene_Lobby OnClick_StageSelectBack", "wait 0.4");
            Assert.False(game.Popups.Popup_SubStageSelect.activeSelf);
            Assert.True(game.Popups.Popup_StageSelect.activeSelf);

            game.Run("click DhScene_Lobby OnClick_GradeSelectBack", "wait 0.4");
            Assert.False(game.Popups.Popup_StageSelect.activeSelf);
            Assert.True(game.Popups.Popup_GradeSelect.activeSelf);
            Assert.Equal(0, DhNetDataCenter.Stage);

            game.Run("click DhScene_Lobby OnClick_GradeSelect 3", "wait 0.4", "click DhScene_Lobby OnClick_LobbyBack");
            Assert.False(game.Popups.Popup_StageSelect.activeSelf);
            game.NoErrors();
        }

        [Fact]
        public void TheStageInTheAddressSkipsTheStageList()
        {
            // The address carries stage=3, which JUtil.GetStageInUrl reads back. Choosing a grade
            // then skips the stage list, opens the sub-stages and stores Stage 3.
            var game = new Game("http://localhost/?stage=3");
            game.Run("click DhScene_Lobby OnClick_GuestLogin", "click DhScene_Lobby OnClick_GradeSelect 5", "wait 0.4");

            Assert.Equal(3, JUtil.GetStageInUrl());
            Assert.False(game.Popups.Popup_StageSelect.activeSelf);
            Assert.True(game.Popups.Popup_SubStageSelect.activeSelf);
            Assert.Equal(3, DhNetDataCenter.Stage);
        }

        [Fact]
        public void ComingSoonOpensAndCloses()
        {
            var game = new Game();
            // The argument chooses the state: true opens the popup and false closes it.
            game.Run("click DhScene_Lobby OnClick_ComingSoon true");
            Assert.True(game.Popups.Popup_ComingSoon.activeSelf);
            game.Run("click DhScene_Lobby OnClick_ComingSoon false");
            Assert.False(game.Popups.Popup_ComingSoon.activeSelf);
        }

        [Fact]
        public void OptionsOpenCloseAndMuteTheMusicAndTheEffects()
        {
            var game = new Game();
            var option = DhOptionManager.Instance;
            // Open toggles: a second click hides the panel. Close hides both the panel and its
            // fade.
            game.Run("click DhOptionManager OnClick_Open");
            Assert.True(option.OptionGO.activeSelf && option.OptionFadeGO.activeSelf);
            game.Run("click DhOptionManager OnClick_Open");
            Assert.False(option.OptionGO.activeSelf);
            game.Run("click DhOptionManager OnClick_Open", "click DhOptionManager OnClick_Close");
            Assert.False(option.OptionGO.activeSelf || option.OptionFadeGO.activeSelf);

            // Each sound button toggles. After one click each, the music is muted and both buttons
            // show the second speaker icon. With effects muted, the ComingSoon click adds no
            // played clip.
            game.Run("click DhOptionManager OnClick_BackgroundSound", "click DhOptionManager OnClick_EffectSound");
            Assert.True(game.Music.mute);
            Assert.Same(option.SoundSetting.SpeakerIcons[1], option.SoundSetting.BackgroundSoundImage.sprite);
            Assert.Same(option.SoundSetting.SpeakerIcons[1], option.SoundSetting.EffectSoundImage.sprite);
            var played = game.Effects.Count;
            game.Run("click DhScene_Lobby OnClick_ComingSoon true");
            Assert.Equal(played, game.Effects.Count);

            // Second clicks turn both sounds back on. The ComingSoon click then plays the button
            // click sound, which becomes the last played effect.
            game.Run("click DhOptionManager OnClick_BackgroundSound", "click DhOptionManager OnClick_EffectSound", "click DhScene_Lobby OnClick_ComingSoon false");
            Assert.False(game.Music.mute);
            Assert.Same(option.SoundSetting.SpeakerIcons[0], option.SoundSetting.BackgroundSoundImage.sprite);
            Assert.Equal(DhBase.ButtonClickSoundFileName, game.Effects.Last().name);
        }

        [Fact]
        public void RankingFromTheLobbyListsNinetyNineRowsAndGoesBackToTheStageList()
        {
            var game = new Game();
            var rank = DhRoot.Instance.Scene_Rank;
            game.Run("click DhScene_Lobby Onclick_OpenRank", "wait 0.1");

            // Opened from the lobby, the ranking lists 99 rows and a fixed name, and shows neither
            // the Replay nor the Result control.
            Assert.Equal(99, rank.Setting.ContentGo.GetComponentsInChildren<DhListItem_Rank>().Length);
            Assert.Equal("홍 길동", rank.Setting.MyID.text);
            Assert.False(rank.Setting.Replay.gameObject.activeSelf || rank.Setting.Result.gameObject.activeSelf);

            // Back is expected to hide the ranking, make the lobby the active scene again and show
            // the stage list.
            game.Run("click DhScene_Rank OnClick_Back", "wait 0.1");
            Assert.False(rank.gameObject.activeSelf);
            Assert.Same(game.Lobby, JSceneManager.Instance.ActiveScene);
            Assert.True(game.Popups.Popup_StageSelect.activeSelf);
            game.NoErrors();
        }

        [Fact]
        public void EndGameEndsTheRun()
        {
            var game = new Game();
            game.Run("click DhScene_Lobby OnClick_EndGame");
            // EndGame is expected to leave the Player in its quit state.
            Assert.True(game.Player.HasQuit);
        }
    }
}
