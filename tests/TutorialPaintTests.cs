/*
 * Walks the lobby tutorial popup and the shared drawing pad through scripted clicks, toggles,
 * slider moves and waits, and checks the frame counter. backInTheLobby plays into a round, returns
 * to the lobby and presses GameStart, which raises the tutorial beside the grade choice; the
 * tutorial tests start from there. Tutorial steps are timed, so the waits between checks decide
 * which step is showing.
 */
using System.Linq;
using UnityEngine;
using XDPaint.Controllers;
using XDPaint.Core;
using XDPaint.Tools;
using Xunit;
using Zensator.DinoHatchery;

namespace Tests
{
    [Collection("Game")]
    public class TutorialPaintTests
    {
        private static Game backInTheLobby()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            game.Run("click DhScene_MainGame OnClick_Lobby", "wait 0.1", "click DhScene_Lobby OnClick_GameStart");
            return game;
        }

        [Fact]
        public void TheTutorialTypesItsTextsJudgesTheSampleBlocksAndShowsItsPages()
        {
            var game = backInTheLobby();
            var tutorial = DhTutorial.Instance;
            Assert.True(game.Popups.Popup_Tutorial.activeSelf && game.Popups.Popup_GradeSelect.activeSelf);

            game.Run("click Popup_Tutorial OnClick_OK", "wait 1");
            // One second after OK only part of the description has been typed, between 20 and 30
            // characters.
            Assert.InRange(tutorial.Desc.text.Length, 20, 30);
            game.Run("wait 3.5");
            Assert.True(tutorial.PaintActing.activeSelf && tutorial.BrushActing.activeSelf);
            game.Run("wait 3");
            Assert.True(tutorial.ArrowActing.activeSelf);

            // Block1 with Block2 is judged wrong and Block1 with Block3 right, and each verdict
            // has its own text and colour.
            game.Run("click Block1 OnClick_Block", "click Block2 OnClick_Block", "wait 0.3");
            Assert.Equal(("오답입니다 !!\n다시 풀어보세요!!", Color.red), (tutorial.AnswerDesc.text, tutorial.AnswerDesc.color));
            game.Run("wait 2", "click Block1 OnClick_Block", "click Block3 OnClick_Block", "wait 0.3");
            Assert.Equal(("정답입니다 !!", Color.blue), (tutorial.AnswerDesc.text, tutorial.AnswerDesc.color));
            game.Run("wait 2");
            Assert.False(tutorial.AnswerDesc.gameObject.activeSelf);
            Assert.True(tutorial.FeverDesc.activeSelf);
            game.Run("wait 5");
            Assert.True(tutorial.FeverGuageDesc.activeSelf);

            game.Run("click Popup_Tutorial OnClick_ItemDesc", "wait 2");
            // Two seconds into the item pages the second item shows and the block page button is
            // still hidden. The button appears three seconds later.
            Assert.True(tutorial.ItemGOs[1].activeSelf && !tutorial.BlockDescButton.activeSelf);
            game.Run("wait 3");
            Assert.Equal("정답 블럭 두개를 보여주는 아이템입니다.", tutorial.ItemTexts[2].text);
            Assert.True(tutorial.BlockDescButton.activeSelf);
            game.Run("click Popup_Tutorial OnClick_BlockDesc");
            Assert.True(tutorial.BlockDesc.activeSelf && !tutorial.ItemDesc.activeSelf);
            // Exit swaps the game description for the end popup.
            game.Run("click Popup_Tutorial OnClick_Exit");
            Assert.True(tutorial.Popup_TutorialEnd.activeSelf && !tutorial.Popup_GameDesc.activeSelf);
            game.NoErrors();
        }

        [Fact]
        public void CancelRemovesTheTutorialAndItShowsOncePerLobby()
        {
            var game = backInTheLobby();
            game.Run("click Popup_Tutorial OnClick_Cancel", "wait 0.1");
            // Cancel destroys the popup and the tutorial singleton. None of the lobby or paint
            // actions below bring it back, and GameStart then opens only the grade choice.
            Assert.Null(game.Popups.Popup_Tutorial);
            Assert.Null(DhTutorial.Instance);

            game.Run("click DhScene_Lobby OnClick_OpenInfomation", "click DhScene_Lobby OnClick_InfoClose", "click DhScene_Lobby OnClick_GameStart",
                "click Root OnClick_OpenPaint", "toggle UpOrDownToggle on", "wait 1.2", "toggle UpOrDownToggle off", "wait 1.2", "click Root OnClick_ClosePaint");
            Assert.Null(game.Popups.Popup_Tutorial);
            Assert.True(game.Popups.Popup_GradeSelect.activeSelf);
            game.NoErrors();
        }

        [Fact]
        public void TheDrawingPadSlidesSetsItsToolAndSizeAndCleansUp()
        {
            var game = backInTheLobby();
            var paint = DhRoot.Instance.Paint.GetComponent<DhPaint>();
            var rect = (RectTransform)paint.transform;
            var controller = Singleton<PaintController>.Instance;
            // Opening the pad hides the tutorial's paint hint. A second later the pad has slid in
            // to y = 0 and shows its guide.
            game.Run("click Popup_Tutorial OnClick_OK", "click Popup_Tutorial OnClick_OpenPaint", "wait 0.1");
            Assert.True(paint.gameObject.activeSelf);
            Assert.False(DhTutorial.Instance.PaintActing.activeSelf);
            game.Run("wait 1");
            Assert.Equal(0f, rect.anchoredPosition.y);
            Assert.True(paint.PaintGuide.activeSelf);

            game.Run("toggle UpOrDownToggle on", "wait 1.1");
            // The up-or-down toggle slides the pad to y = -890 and back, hiding the guide.
            Assert.Equal(-890f, rect.anchoredPosition.y);
            Assert.False(paint.PaintGuide.activeSelf);
            game.Run("toggle UpOrDownToggle off", "wait 1.1");
            Assert.Equal(0f, rect.anchoredPosition.y);

            game.Run("toggle EraseToggle on");
            Assert.Equal(PaintTool.Erase, controller.Tool);
            // Turning the toggle named Toggle off and then on selects the brush again.
            game.Run("toggle Toggle off", "toggle Toggle on");
            Assert.Equal(PaintTool.Brush, controller.Tool);
            game.Run("slide Slider 0.4");
            // Slider 0.4 sets both the brush size and the preview scale.
            Assert.Equal((0.4f, 0.4f), (controller.Brush.Size, paint.BrushSetting.PreviewTransform.localScale.x));

            var drawing = paint.PaintManager.PaintObject.Texture;
            // A texture is put into the history so CleanUp has something to clear. CleanUp must
            // then replace the texture and empty the history.
            paint.PaintManager.PaintObject.TextureKeeper.History.Add(drawing);
            game.Run("click Paint OnClick_CleanUp");
            Assert.NotSame(drawing, paint.PaintManager.PaintObject.Texture);
            Assert.Empty(paint.PaintManager.PaintObject.TextureKeeper.History);
            Assert.False(paint.PaintGuide.activeSelf);

            game.Run("click Root OnClick_ClosePaint");
            Assert.False(paint.gameObject.activeSelf);
            // Closing the pad shows the tutorial's paint and brush hints again.
            Assert.True(DhTutorial.Instance.PaintActing.activeSelf && DhTutorial.Instance.BrushActing.activeSelf);
            game.NoErrors();
        }

        [Fact]
        public void TheGameOpensTheSamePad()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            game.Run("click DhScene_MainGame OnClick_OpenPaint");
            Assert.True(DhRoot.Instance.Paint.activeSelf);
        }

        [Fact]
        public void TheFrameCounterShowsAboutThirtyAndPauseWhileTimeStandsStill()
        {
            var game = new Game();
            var fps = DhRoot.Instance.GetComponentInChildren<DhFpsInfo>().FpsText;
            game.Wait(3f);
            // After three seconds of play the counter reads 30 Fps, and with timeScale at 0 it
            // shows Pause.
            Assert.Equal("30 Fps", fps.text);
            Time.timeScale = 0f;
            game.Wait(0.1f);
            Assert.Equal("Pause", fps.text);
        }
    }
}
