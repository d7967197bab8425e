/*
 * Plays whole rounds through the Game helper: countdown and board setup, matching and wrong pairs
 * with their effect on score, combo and gauge, trap and ice blocks, fever, items, pause and help.
 * It also covers the result screens for winning, timing out, replaying and leaving. Most tests
 * call StartRound with grade, stage and sub-stage, drive input with scripted click commands and
 * Pick, and let time pass with Wait. They read state from game.Main, DhRoot and DhNetDataCenter.
 * The static StageInfos array is indexed by grade, stage minus one and sub-stage minus one.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zensator;
using Zensator.DinoHatchery;

namespace Tests
{
    /// <summary>
    /// Shares the "Game" collection so xUnit never runs these tests in parallel with the others, as
    /// all of them use singletons and static data.
    /// </summary>
    [Collection("Game")]
    public class RoundTests
    {
        [Fact]
        public void ARoundCountsDownThenTurnsTheBlocksUpAndRunsTheTimer()
        {
            var game = new Game();
            game.ChooseStage(3, 1);
            game.Run("click DhScene_Lobby OnClick_SubStageSelect 1", "wait 1.2");
            Assert.Same(game.Main, JSceneManager.Instance.ActiveScene);
            Assert.Equal(DhBase.InGameBGMName, game.Music.clip.name);
            var countDown = JWindowManager.Instance.PostCanvas.GetComponentInChildren<DhStageCountDown>();
            var seen = new System.Collections.Generic.List<string>();
            // Each frame records the countdown text when it changes and clicks the first block.
            // The loop ends after 300 frames or once the countdown object is destroyed, since
            // Unity's == then reports null.
            for (int i = 0; i < 300 && countDown != null; i++)
            {
                if (seen.LastOrDefault() != countDown.DurationText.text) seen.Add(countDown.DurationText.text);
                game.Run($"click {game.Path(game.Blocks[0])} OnClick_Item");
                game.Wait(Example.Player.FrameTime);
            }
            // Five distinct texts appear in order, and the clicks above left the block unselected,
            // so the board cannot be picked during the countdown.
            Assert.Equal(new[] { "준 비!!", "3", "2", "1", "시 작!!" }, seen);
            Assert.Equal(new[] { "CountDown", "CountDown", "CountDown", "Start" }, game.Effects.Select(c => c.name).Where(n => n == "CountDown" || n == "Start"));
            Assert.False(game.Blocks[0].IsSelected);

            game.Wait(2f);
            // The grade 3, stage 1, sub-stage 1 board has nine blocks, all face up once the
            // countdown is over.
            Assert.Equal(9, game.Blocks.Count);
            Assert.All(game.Blocks, b => Assert.False(b.IsBack));
            Assert.Equal("식과 답을 연결하세요.", DhRoot.Instance.StageQuiz.QuestionRoot.GetComponentInChildren<UnityEngine.UI.Text>().text);
            Assert.Equal("4 : 59", game.Main.GuiSetting.Timer.text);
            // _quizIndex is private, so it is read through reflection, and it must still be 0.
            Assert.Equal(0, typeof(DhStageQuiz).GetField("_quizIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DhRoot.Instance.StageQuiz));
            game.NoErrors();
        }

        [Fact]
        public void MatchesScoreWithComboAndAWrongPairCostsGaugeAndCombo()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            var state = game.Main.State;
            var (a, b) = game.MatchingPair();
            game.Pick(a, b);
            game.Wait(0.5f);
            Assert.True(a.IsAnswer && b.IsAnswer && a.IsBack && b.IsBack);
            // Half a second after the match both blocks are answered and turned, while GoalScore
            // still sits between 1 and 99. Another half second later the score text reads 100.
            Assert.InRange(state.GoalScore, 1, 99);
            game.Wait(0.5f);
            Assert.Equal("100", game.Main.GuiSetting.Score.text);
            Assert.Equal("1", game.Main.GuiSetting.ComboText.text);
            Assert.True(game.Main.GuiSetting.ComboImage.gameObject.activeSelf);

            game.Answer();
            // The second match comes with a combo of 1 and adds 100 + 1 × 20 = 120, reaching 220.
            Assert.Equal(220, state.Score);

            var rate = game.Main.Fever.Rate;
            var (c, d) = game.WrongPair();
            game.Pick(c, d);
            // A wrong pair takes 0.03 off the gauge and resets the combo. The first block stays
            // selected until about 0.4 seconds have passed.
            Assert.Equal(rate - 0.03f, game.Main.Fever.Rate, 4);
            Assert.Equal(0, game.Main.Fever.Combo);
            Assert.True(c.IsSelected);
            game.Wait(0.4f);
            Assert.False(c.IsSelected || d.IsSelected);

            game.Answer();
            // With the combo back at 0 the next match adds a plain 100: 220 + 100 = 320.
            Assert.Equal(320, state.Score);
            game.NoErrors();
        }

        [Fact]
        public void ANewQuizComesWhenNoPairIsLeft()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            var first = game.Blocks.Select(b => b.BlockData).ToArray();
            // Three answers plus this pick use four pairs of the nine blocks, and 1.5 seconds
            // later every block, the odd one too, is face down.
            for (int i = 0; i < 3; i++) game.Answer();
            var (a, b) = game.MatchingPair();
            game.Pick(a, b);
            game.Wait(1.5f);
            Assert.All(game.Blocks, b => Assert.True(b.IsBack));

            game.Wait(3f);
            Assert.All(game.Blocks, b => Assert.False(b.IsBack || b.IsAnswer));
            // Three seconds later a fresh board is up, and it holds none of the first board's
            // BlockData objects.
            Assert.Empty(game.Blocks.Select(b => b.BlockData).Intersect(first));
            game.MatchingPair();
            game.NoErrors();
        }

        [Fact]
        public void ATrapInAWrongPairShowsTheWrongMark()
        {
            var game = new Game();
            game.StartRound(3, 1, 2);
            // Sub-stage 2 places exactly one trap block, and its partner here is any block Compare
            // does not pair with it.
            var trap = game.Blocks.Single(b => b.BlockData.BlockType == eBlockType.Trap);
            Assert.True(trap.TrapFrameImage.gameObject.activeSelf);
            var other = game.Blocks.First(b => b != trap && !DhStageQuizData.Compare(trap.BlockData, b.BlockData));
            game.Pick(trap, other);

            Assert.Single(DhRoot.Instance.StageQuiz.WrongRoot.GetComponentsInChildren<DhEffectWrong>());
            game.NoErrors();
        }

        [Fact]
        public void IceCannotBePickedAndThawsWhenItsNeighbourIsAnswered()
        {
            var game = new Game();
            game.StartRound(3, 1, 4);
            var ice = game.Blocks.Single(b => b.BlockData.BlockType == eBlockType.Ice);
            Assert.True(ice.IceImage.gameObject.activeSelf);
            // Clicking ice does not select it. Answering the pair that includes an IceNeighbor
            // block turns the ice into a plain block that can then be selected.
            game.Run($"click {game.Path(ice)} OnClick_Item");
            Assert.False(ice.IsSelected);

            var neighbour = game.Blocks.First(b => b.BlockData.BlockType == eBlockType.IceNeighbor);
            var partner = game.Blocks.First(b => b != neighbour && DhStageQuizData.Compare(neighbour.BlockData, b.BlockData));
            game.Pick(neighbour, partner);
            game.Wait(1.5f);
            Assert.Equal(eBlockType.None, ice.BlockData.BlockType);
            Assert.False(ice.IceImage.gameObject.activeSelf);
            game.Run($"click {game.Path(ice)} OnClick_Item");
            Assert.True(ice.IsSelected);
            game.NoErrors();
        }

        [Fact]
        public void TwoIceBlocksKeepTheirNeighboursAndAPairToThawThem()
        {
            var game = new Game();
            game.ChooseStage(6, 1);
            DhNetDataCenter.SubStage = 4;
            var netData = DhNetDataCenter.Quizzes.First(q => q.Grade == eGrade.Es6 && q.Stage == 1);
            // Each of twenty seeds fixes Unity's random state before CopyAndShuffleBlockTexts, so
            // every layout is repeatable and several layouts get checked.
            for (int seed = 1; seed <= 20; seed++)
            {
                Random.InitState(seed);
                DhNetData_Quiz.CopyAndShuffleBlockTexts(eGrade.Es6, 1);
                var blocks = new DhStageQuizData(netData).BlockDatas;
                // Gives the orthogonal neighbours on the 4 × 4 board, with -1 dropped for a
                // missing side. For example, k = 4 yields 0 above, 8 below, no left and 5 on the
                // right, so {0, 8, 5}, and k = 15 yields {11, 14}.
                System.Func<int, int[]> beside = k => new[] { k - 4, k + 4, k % 4 > 0 ? k - 1 : -1, k % 4 < 3 ? k + 1 : -1 }.Where(n => n >= 0 && n < 16).ToArray();
                for (int k = 0; k < 16; k++)
                {
                    // Every ice block needs an IceNeighbor beside it whose partner is not ice, so
                    // the pair that thaws it can be answered. Every IceNeighbor needs an ice block
                    // beside it.
                    if (blocks[k].BlockType == eBlockType.Ice)
                        Assert.Contains(beside(k), n => blocks[n].BlockType == eBlockType.IceNeighbor
                            && blocks.Any(o => o.BlockType != eBlockType.Ice && DhStageQuizData.Compare(blocks[n], o)));
                    if (blocks[k].BlockType == eBlockType.IceNeighbor)
                        Assert.Contains(beside(k), n => blocks[n].BlockType == eBlockType.Ice);
                }
            }
        }

        [Fact]
        public void APooledEffectWaitsWhilePausedAndTrailsAgainWhenReused()
        {
            var game = new Game();
            var effects = DhEffectManager.Instance;
            // A trail child is added to the prefab so the pooled copy has a TrailRenderer to
            // check.
            new GameObject("Trail").AddComponent<TrailRenderer>().transform.SetParent(effects.Prefabs.ResultWin.transform);
            var effect = effects.Add<DhEffectBase>(effects.Prefabs.ResultWin);
            effect.Pause();
            game.Wait(2f);
            Assert.True(effect.gameObject.activeSelf);
            effect.Continue();
            game.Wait(2f);
            Assert.False(effect.gameObject.activeSelf);

            // Once the effect has finished and gone inactive, Add hands back the same pooled
            // instance, and its trail emits again.
            Assert.Same(effect, effects.Add<DhEffectBase>(effects.Prefabs.ResultWin));
            Assert.True(effect.GetComponentInChildren<TrailRenderer>().emitting);
        }

        [Fact]
        public void AFullGaugeStartsFeverThatDoublesScoresForSixSeconds()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            var fever = game.Main.Fever;
            while (!fever.IsFever) game.Answer();
            Assert.Equal(1f, fever.Rate);
            Assert.True(game.Main.GuiSetting.FeverFever.gameObject.activeSelf);
            Assert.Equal(1.5f, game.Music.pitch);

            var score = game.Main.State.Score;
            var combo = fever.Combo;
            game.Answer();
            // In fever a match scores double, so with a combo of 5 it adds (100 + 5 × 20) × 2 =
            // 400.
            Assert.Equal((100 + combo * 20) * 2, game.Main.State.Score - score);
            game.Wait(1f);
            Assert.Contains(game.Blocks, b => b.FrameImage.color.g < 0.7f);

            // Seven more seconds outlast the fever, which leaves the rate and the gauge fill at
            // zero.
            game.Wait(7f);
            Assert.False(fever.IsFever);
            Assert.Equal(0f, fever.Rate);
            Assert.Equal(0f, game.Main.GuiSetting.FeverMainGuage.fillAmount);
            game.NoErrors();
        }

        [Fact]
        public void ItemsDoubleTheScoreStopTheTimerAndShowAHintWithCountsAndCooldowns()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            var state = game.Main.State;

            // Item 0 doubles scores, so one answer with combo 0 gives 100 × 2 = 200, and the rate
            // is back to 1 three seconds later.
            game.Run("click BonusScore OnSelectItem 0");
            Assert.Equal(2f, state.ScoreBonusRate);
            Assert.Equal("1", DhRoot.Instance.GetComponentsInChildren<DhStageItem>().First().ItemCountText.text);
            game.Answer();
            Assert.Equal(200, state.Score);
            game.Wait(3f);
            Assert.Equal(1f, state.ScoreBonusRate);

            game.Run("click StopTimer OnSelectItem 1");
            var timer = state.Timer;
            game.Wait(2f);
            // The stopped timer holds for two seconds and is running again two seconds after that.
            Assert.Equal(timer, state.Timer);
            game.Wait(2f);
            Assert.True(state.Timer < timer);

            game.Run("click Hint OnSelectItem 2");
            var hinted = game.Blocks.Where(b => b.IsShowHint).ToArray();
            Assert.Equal(2, hinted.Length);
            Assert.True(DhStageQuizData.Compare(hinted[0].BlockData, hinted[1].BlockData));

            // A Hint click straight after the first still leaves a count of 1, and the clicks
            // spaced five seconds apart run it down to 0. UseItemCount is static and counts uses
            // across all items.
            game.Run("click Hint OnSelectItem 2");
            Assert.Equal(1, DhRoot.Instance.GetComponentsInChildren<DhStageItem>()[2].CurrentItemCount);
            game.Wait(5f);
            game.Run("click Hint OnSelectItem 2");
            game.Wait(5f);
            game.Run("click Hint OnSelectItem 2");
            Assert.Equal(0, DhRoot.Instance.GetComponentsInChildren<DhStageItem>()[2].CurrentItemCount);
            Assert.Equal(4, DhStageItem.UseItemCount);
            game.NoErrors();
        }

        [Fact]
        public void PauseAndHelpHoldTheTimerUntilContinueAndLobbyGoesBack()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            var state = game.Main.State;
            // Pause and Help each hold the timer and show "Pause" in the frame counter until
            // Continue.
            foreach (var button in new[] { "OnClick_PauseGame", "OnClick_Help" })
            {
                game.Run($"click DhScene_MainGame {button}");
                var timer = state.Timer;
                game.Wait(2f);
                Assert.Equal(timer, state.Timer);
                Assert.Equal("Pause", DhRoot.Instance.GetComponentInChildren<DhFpsInfo>().FpsText.text);
                game.Run("click DhScene_MainGame Onclick_Continue", "wait 1");
                Assert.True(state.Timer < timer);
                Assert.False(game.Main.GuiSetting.PausePopup.activeSelf || game.Main.GuiSetting.HelpPopup.activeSelf);
            }

            game.Run("click DhScene_MainGame OnClick_Lobby", "wait 0.1");
            Assert.Same(game.Lobby, JSceneManager.Instance.ActiveScene);
            Assert.False(game.Main.gameObject.activeSelf);
            Assert.Equal(DhBase.LobbyBGMName, game.Music.clip.name);
            // Going back to the lobby clears the chosen grade, stage and sub-stage.
            Assert.Equal((eGrade.None, 0, 0), (DhNetDataCenter.Grade, DhNetDataCenter.Stage, DhNetDataCenter.SubStage));
            game.NoErrors();
        }

        [Fact]
        public void TwentyAnswersHatchTheEggAndTheResultShowsSuccess()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            for (int i = 0; i < 20; i++)
            {
                game.Answer();
                // A nine-block board holds four pairs, so after every fourth answer (i = 3, 7, 11,
                // 15) the test waits for the next board, and after the twentieth it does not.
                if (i % 4 == 3 && i < 19) game.Wait(4f);
            }
            Assert.True(game.Main.EggInfo.EggBrokenAnimator.gameObject.activeSelf);
            game.Wait(3f);
            var result = game.Main.GuiSetting;
            Assert.True(result.DhScene_Result.gameObject.activeSelf);
            Assert.True(result.DhScene_Result.Setting.Lables[0].activeSelf);
            Assert.False(result.DhScene_Result.Setting.Lables[1].activeSelf);
            Assert.Equal(game.Main.State.Score.ToString(), result.ResultScore.text);
            Assert.Equal("0", result.ResultUseItemCount.text);
            Assert.StartsWith("4 : ", result.ResultRemainTime.text);
            Assert.True(game.Main.DinoInfo.Animators[(int)game.Main.EggInfo.CurrentEggColorType].gameObject.activeSelf);
            // A win gives three stars to sub-stage 1 and unlocks sub-stage 2 at [3, 0, 1].
            Assert.Equal(3, DhNetDataCenter.StageInfos[3, 0, 0].StarCount);
            Assert.False(DhNetDataCenter.StageInfos[3, 0, 1].IsLock);
            game.NoErrors();
        }

        [Fact]
        public void WithNoAnswersTheTimeRunsOutToAFailure()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            // 301 seconds outlasts the 300-second timer.
            game.Wait(301f);

            var result = game.Main.GuiSetting.DhScene_Result;
            Assert.True(result.gameObject.activeSelf);
            Assert.True(result.Setting.Lables[1].activeSelf);
            Assert.True(result.Setting.SkullRoot.activeSelf);
            Assert.Equal(0, DhNetDataCenter.StageInfos[3, 0, 0].StarCount);
            Assert.Equal("0 : 00", game.Main.GuiSetting.ResultRemainTime.text);
            game.NoErrors();
        }

        [Fact]
        public void ResultExitsToTheSubStagesReplaysAndOpensTheRanking()
        {
            var game = new Game();
            game.StartRound(3, 1, 1);
            game.Answer();
            game.Wait(301f);
            var result = game.Main.GuiSetting.DhScene_Result;

            game.Run("click DhScene_Result OnClick_Rank", "wait 0.1");
            Assert.True(DhRoot.Instance.Scene_Rank.gameObject.activeSelf);
            game.Run("click DhScene_Rank OnClick_Back");
            Assert.False(DhRoot.Instance.Scene_Rank.gameObject.activeSelf);
            Assert.True(result.gameObject.activeSelf);

            game.Run("click DhScene_Result OnClick_Replay", "wait 1");
            Assert.False(result.gameObject.activeSelf);
            // Replay resets the timer to 300 and the score to 0 and starts a new countdown.
            Assert.Equal((300f, 0), (game.Main.State.Timer, game.Main.State.Score));
            Assert.NotNull(JWindowManager.Instance.PostCanvas.GetComponentInChildren<DhStageCountDown>());
            // Ten seconds cover the countdown, then the timer runs out again so the result screen
            // can be exited.
            game.Wait(10f);
            game.Wait(301f);

            game.Run("click DhScene_Result OnClick_Exit", "wait 0.1");
            Assert.Same(game.Lobby, JSceneManager.Instance.ActiveScene);
            Assert.True(game.Popups.Popup_SubStageSelect.activeSelf);
            Assert.False(game.Main.gameObject.activeSelf);
            // After the failed round with one answer, the first star of sub-stage 1 keeps
            // DefaultStarColor.
            Assert.Equal(DhSubStageInfo.DefaultStarColor, game.Lobby.SubStage.StageInfos[0].StarImages[0].color);
            game.NoErrors();
        }

        [Theory]
        [InlineData(6, 0)]
        [InlineData(13, 1)]
        [InlineData(14, 2)]
        public void FailureStarsFollowTheShareAnswered(int correct, int stars)
        {
            var game = new Game();
            game.StartRound(3, 1, 5);
            // CorrectCount is set directly before a failed result: 6 answers earn no star, 13 earn
            // one and 14 earn two.
            game.Main.State.CorrectCount = correct;
            game.Main.ShowResultPopup(false);

            Assert.Equal(stars, DhNetDataCenter.StageInfos[3, 0, 4].StarCount);
        }

        [Fact]
        public void ClearingTheLastSubStageKeepsTheUnlockInRange()
        {
            var game = new Game();
            game.StartRound(3, 1, 9);
            // Sub-stage 9 sits at index 8 and has no next sub-stage. The test locks it and expects
            // a win to leave it with three stars, unlocked and with no errors.
            DhNetDataCenter.StageInfos[3, 0, 8].IsLock = true;
            game.Main.ShowResultPopup(true);

            Assert.Equal(3, DhNetDataCenter.StageInfos[3, 0, 8].StarCount);
            Assert.False(DhNetDataCenter.StageInfos[3, 0, 8].IsLock);
            game.NoErrors();
        }
    }
}
