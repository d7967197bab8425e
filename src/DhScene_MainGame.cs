/*
 * Runs one stage of the quiz game. Enabling the component resets all stage state and starts a
 * countdown, and after a delayed screen fade it installs a per-frame updater that drains the game
 * timer, refreshes the score, combo and fever displays, and drives the egg animation. Answers
 * arrive through CheckQuizAnswer, which scores a correct answer after a short scheduled delay,
 * fills the fever gauge, cracks the egg in steps and calls ClearQuiz once every answer is found;
 * running out of time shows a failed result instead. The nested classes hold the per-stage state,
 * and resetStage and exitStage call their Reset and Exit methods together. The static TimeScale,
 * DeltaTime and s_isFailed are shared with those classes, and DeltaTime is Unity's frame time
 * multiplied by TimeScale, so a TimeScale of zero freezes every timer the updater advances.
 */
using DG.Tweening;
using Zensator.Mobile;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    /// <summary>
    /// Overrides JScene's OnEnable and OnDisable, so a stage is built each time this scene object
    /// is activated and torn down each time it is deactivated; pause and help change Unity's own
    /// Time.timeScale, which is separate from the static TimeScale.
    /// </summary>
    public class DhScene_MainGame : JScene
    {
        //**************************************************
        /*! @brief イベント名:メインゲーム開始
         */
        public const string OnMainGameStart = "OnMainGameStart";

        //**************************************************
        /*! @brief タイムスケール
         */
        public static float TimeScale = 1.0f;

        //**************************************************
        /*! @brief デルタタイム
         */
        public static float DeltaTime = 0.0f;

        //**************************************************
        /*! @brief シャッフルの間隔
         */
        const float _randomShuffleItv = 10.0f;

        //**************************************************
        /*! @brief シャッフルの遅延
         */
        float _randomShuffleDelay = 0.0f;

        //**************************************************
        /*! @brief シャッフルの使用フラグ
         */
        bool _useRandomShuffle = false;

        //**************************************************
        /*! @brief 失敗フラグ
         */
        static bool s_isFailed = false;

        //**************************************************
        /*! @brief アップデーター
         */
        System.Action m_updater = null;

        //**************************************************
        /*! @brief 卵割イベントスケジューラ
         */
        JScheduledEvent _updateEggBrokenSE;

        //**************************************************
        /*! @brief Rootオブジェクト
         */
        public DhRoot Root => DhRoot.Instance;

        //**************************************************
        /*! @brief ロビーシーン
         */
        public DhScene_Lobby Scene_Lobby => Root.Scene_Lobby;

        //**************************************************
        /*! @brief メインゲームシーン
         */
        public DhScene_MainGame Scene_MainGame => Root.Scene_MainGame;

        //**************************************************
        /*! @brief ステージクイズ
         */
        public DhStageQuiz StageQuiz => Root.StageQuiz;

        //**************************************************
        /*! @brief GUI設定
         */
        public NGuiSetting GuiSetting = new NGuiSetting();

        //**************************************************
        /*! @brief フィーバー情報
         */
        public NFever Fever = new NFever();

        //**************************************************
        /*! @brief ステータス情報
         */
        public NState State = new NState();

        //**************************************************
        /*! @brief 卵情報
         */
        public NEggInfo EggInfo = new NEggInfo();

        //**************************************************
        /*! @brief 恐竜情報
         */
        public NDinoInfo DinoInfo = new NDinoInfo();

        //**************************************************
        /*! @brief 祭壇情報
         */
        public NAltarInfo AltarInfo = new NAltarInfo();

        //**************************************************
        /*! @brief 恐竜のトランスフォーム設定済みフラグ
         */
        bool _setupTransform = false;

        //**************************************************
        //
        //**************************************************
        public override void OnEnable()
        {
            // Starts the looping in-game BGM before the base enable; resetStage then sets its
            // pitch back to 1.0 in case a previous fever left it at 1.5.
            JSoundManager.Instance.PlayBGM(DhBase.InGameBGMName, loop: true);

            base.OnEnable();

            // Update関数をnullにしておく
            m_updater = null;

            // m_updater was just cleared, so Update does nothing while resetStage rebuilds the
            // stage and until the fade below completes.
            resetStage();

            // クイズ内容を更新
            updateGameInfo();
            // One manual pass fills the timer, score and gauge texts and sets the egg animator
            // speed before play starts; resetStage zeroed DeltaTime, so nothing advances in this
            // pass.
            EggInfo.Update();

            // フェードアウト後に更新を開始
            JScheduler.Instance.Schedule(1.0f, () =>
            {
                // After a one-second scheduled wait, the shared fade image goes to alpha 0 over
                // another second, so per-frame updates begin about two seconds after enabling.
                JSingleton<JWindowManager>.Instance._fade_image.DOFade(0.0f, 1.0f).SetEase(Ease.InCirc).OnComplete(() =>
                {
                    // Installed only when the fade completes; each frame then runs updateTimer
                    // before updateGameInfo, so a timeout can open the result popup in the same
                    // frame the texts are refreshed.
                    m_updater = () =>
                    {
                        // With TimeScale 0 (during the countdown or once a result is shown)
                        // DeltaTime is 0, and the game timer, combo fade, fever timers and score
                        // interpolation all stop; at 60 fps and TimeScale 1 it is about 0.0167.
                        DeltaTime = UnityEngine.Time.deltaTime * TimeScale;

                        updateTimer();
                        updateGameInfo();
                        EggInfo.Update();
                    };
                });
            });
        }

        //**************************************************
        //
        //**************************************************
        public override void OnDisable()
        {
            // Clears effects, egg, dinosaur, altar and combo visuals before the base class
            // disables the scene.
            exitStage();

            // 親クラスのOnDisableを必ず呼ぶ。
            base.OnDisable();
        }

        //**************************************************
        //
        //**************************************************
        public void Update()
        {
            // The null-conditional call skips all frame logic during the intro, while m_updater is
            // still null.
            m_updater?.Invoke();
        }

        //**************************************************
        //
        //**************************************************
        public bool CheckQuizAnswer()
        {
            // isWrong is filled by StageQuiz.CheckQuizAnswer and read only when that call returns
            // false.
            var isWrong = false;
            // A true return counts as a correct answer: the sound plays at once, while scoring and
            // the next blocks wait 0.3 seconds.
            if (StageQuiz.CheckQuizAnswer(out isWrong))
            {
                JSoundManager.Instance.PlayEffectSync(DhBase.AnswerSoundFileName);

                // 正解ならランダムシャッフルのパフォーマンスを抑えるためにタイマーをリセットしておく
                _randomShuffleDelay = 0.0f;

                // クリックできない時間を作る
                DhStageQuizBlock.s_canClick = false;

                // Clicks stay disabled for this delay; the callback re-enables them unless the
                // stage is cleared or IsCorrectionTimer is set.
                JScheduler.Instance.Schedule(0.3f, () =>
                {
                    // スコア計算
                    var baseScore = (int)(DhScene_MainGame.NState.ScoreBonus * State.ScoreBonusRate);
                    // Combo is read before it is incremented, and the multiplication runs before
                    // the integer division. With ScoreBonusRate 1 the base is 100: the first
                    // correct answer of a chain adds 100, the second adds 100 + 1*100/5 = 120, and
                    // the fourth adds 100 + 60 = 160.
                    var comboBonus = Fever.Combo++ * baseScore / 5;
                    // During fever the total is doubled, so a fourth chained answer in fever adds
                    // (100 + 60) * 2 = 320; the float result is truncated when it is added to
                    // Score.
                    var addScore = (baseScore + comboBonus) * (Fever.IsFever ? NFever.ScoreBonusRate : 1.0f);
                    // PrevScore together with a zeroed ScoreLerpDelay lets updateGameInfo count
                    // the displayed score up from the old value to the new one over half a second
                    // of DeltaTime.
                    State.PrevScore = State.Score;
                    State.Score += (int)addScore;
                    State.CorrectCount++;
                    State.ScoreLerpDelay = 0.0f;

                    // コンボリセット
                    Fever.ComboDelay = 0.0f;

                    // コンボ更新
                    var color = GuiSetting.ComboImage.color;
                    // The combo badge and number are made fully opaque again because
                    // updateGameInfo fades their alpha as ComboDelay grows; zeroing ComboDelay
                    // above restarts that ten-second window.
                    color.a = 1.0f;
                    GuiSetting.ComboImage.color = color;
                    color = GuiSetting.ComboText.color;
                    color.a = 1.0f;
                    GuiSetting.ComboText.color = color;
                    GuiSetting.ComboText.text = Fever.Combo.ToString();
                    // Any running shake on the badge is completed and killed first, so each
                    // correct answer starts a fresh 0.75-second shake from the shake's end
                    // position.
                    GuiSetting.ComboImage.transform.DOKill(true);
                    GuiSetting.ComboImage.transform.DOShakePosition(0.75f, 10.0f, 20, 90, false, true);
                    // The badge is hidden on a wrong answer, on combo timeout and at reset, so it
                    // is shown again here.
                    if (false == GuiSetting.ComboImage.gameObject.activeSelf)
                    {
                        GuiSetting.ComboImage.gameObject.SetActive(true);
                    }

                    // The gauge grows only outside fever; during fever Rate stays at 1.0 until
                    // updateGameInfo ends the fever.
                    if (Fever.IsFever.Equals(false))
                    {
                        // ランダムシャッフルの遅延をリセット
                        _randomShuffleDelay = 0.0f;

                        // 正解したらフィーバーゲージを加算
                        // For a correct answer outside fever, the gauge gains 0.12 plus 0.03 for
                        // each combo beyond the first, with the bonus capped at 0.2. Example:
                        // combo 4 adds 0.12 + 0.09 = 0.21. From combo 8 on, every answer adds
                        // 0.32.
                        Fever.Rate += NFever.BaseBonusRate + UnityEngine.Mathf.Min(0 < Fever.Combo ? NFever.ComboBonusRate * (Fever.Combo - 1) : 0, NFever.MaxComboBonusRate);

                        // フィーバー状態に移行
                        if (1.0f <= Fever.Rate)
                        {
                            // Rate is clamped to exactly 1.0, and the fever and reduction timers
                            // restart from zero; updateGameInfo ends the fever once
                            // NFever.BaseRemainTime (6 seconds) of unpaused DeltaTime has passed.
                            Fever.IsFever = true;

                            // Paired with SetPoppingBlocks(false) when the fever ends in
                            // updateGameInfo and in ClearQuiz.
                            StageQuiz.SetPoppingBlocks(true);

                            Fever.Rate = 1.0f;
                            Fever.BaseDelay = 0.0f;
                            Fever.ReductionDelay = 0.0f;

                            GuiSetting.StartFever();

                            // StartFever has already raised the BGM pitch to 1.5; the egg speeds
                            // up through EggInfo.Update, which multiplies AniSpeed by TimeScale.
                            EggInfo.AniSpeed = 1.5f;
                        }
                    }

                    // 卵演出
                    EggInfo.ChangeTextureAndEggObj((float)State.CorrectCount / StageQuiz.AllAnswerCount);

                    // 完全に解いたら勝利
                    if (State.CorrectCount.Equals(StageQuiz.AllAnswerCount))
                    {
                        // Reached only when CorrectCount equals AllAnswerCount. ClearQuiz stops
                        // the timer, and clicks stay disabled because the re-enable branch below
                        // is skipped.
                        ClearQuiz();
                    }
                    else
                    {
                        // クイズブロックを更新
                        StageQuiz.BuildNextBlocks();
                        // クリック可能に
                        if (false.Equals(State.IsCorrectionTimer))
                        {
                            // Clicks are re-enabled only when IsCorrectionTimer is false;
                            // otherwise they stay disabled from before the delay.
                            DhStageQuizBlock.s_canClick = true;
                        }
                    }
                });

                // Returns before the delayed scoring runs, so State.Score and CorrectCount do not
                // yet include this answer when the caller sees true.
                return true;
            }
            else
            {
                // A false return with isWrong true counts as a wrong answer. A false return with
                // isWrong false changes nothing here.
                if (isWrong)
                {
                    // The wrong-block sound plays in every wrong case, including during fever,
                    // where the gauge penalty below is skipped.
                    JSoundManager.Instance.PlayEffectSync(DhBase.WrongBlockSoundFileName);

                    // ランダムシャッフルの遅延をリセット
                    _randomShuffleDelay = 0.0f;

                    // 不正解したらフィーバーゲージを減少
                    if (Fever.IsFever.Equals(false))
                    {
                        // Outside fever a wrong answer removes 0.03 from the gauge, floored at 0
                        // (0.05 becomes 0.02, 0.01 becomes 0), and ends the combo. Setting
                        // IsTracking makes the trailing gauge hold for half a second before
                        // sliding down to the main gauge, which shows the amount lost.
                        State.IsTracking = true;
                        State.TrackingDelay = 0.0f;
                        Fever.Rate = UnityEngine.Mathf.Max(Fever.Rate - NFever.WrongBonusRate, 0.0f);
                        Fever.StopCombo();
                        // 非表示にしておく
                        GuiSetting.ComboImage.gameObject.SetActive(false);
                    }
                }
            }

            // False both for a wrong answer and for an answer that was judged neither right nor
            // wrong.
            return false;
        }

        //**************************************************
        //
        //**************************************************
        void resetStage()
        {
            // These statics are shared with the nested classes, so they are restored first;
            // s_isFailed false lets the egg animation run again after a failed stage.
            TimeScale = 1.0f;
            DeltaTime = 0.0f;
            DhStageQuizBlock.s_canClick = true;
            s_isFailed = false;

            // Returns the pitch to normal in case a fever left it at 1.5.
            JSoundManager.Instance.SetBGMPitch(1.0f);

            // エフェクトをすべて削除
            DhEffectManager.Instance.DestroyAll(true);

            // スタートカウントダウンをかける
            if (null != GuiSetting.CountDownPrefab)
            {
                // The countdown is parented to the window manager's PostCanvas. If no prefab is
                // assigned, or the instance has no DhStageCountDown, the stage starts without
                // freezing.
                var countDown = Instantiate(GuiSetting.CountDownPrefab, JSingleton<JWindowManager>.Instance.PostCanvas.transform);
                if (null != countDown)
                {
                    // 最前面にする（一部のエフェクトに隠されたりしていた）
                    countDown.transform.SetAsLastSibling();

                    var countDownCmpt = countDown.GetComponent<DhStageCountDown>();
                    if (null != countDownCmpt)
                    {
                        // カウントダウン中はゲームを動かさない
                        TimeScale = 0.0f;
                        // IsStopTimer blocks the timer independently of TimeScale. The countdown's
                        // OnComplete below clears only this flag and the input panel, not
                        // TimeScale or s_canClick.
                        State.IsStopTimer = true;
                        DhStageQuizBlock.s_canClick = false;

                        // 操作できないようにする
                        GuiSetting.IgnoreInputPanel?.SetActive(true);

                        // State.Reset further down does not touch IsStopTimer, so the flag set
                        // above survives until this callback runs.
                        countDownCmpt.OnComplete = () =>
                        {
                            State.IsStopTimer = false;
                            GuiSetting.IgnoreInputPanel?.SetActive(false);
                        };
                    }
                }
            }

            // このタイミングでイベント通知してスタート演出を優先表示にする
            // 演出が終わってからタイマーを動かしたい
            JEventHandler.ExecuteEvent(OnMainGameStart);

            // These run after the countdown setup and the start event, in this order. NFever.Reset
            // sets Rate to 0.1 while GuiSetting.Reset zeroes the gauge fill, so updateGameInfo
            // then eases the fill toward 10%. State.Reset puts Timer back to 300 seconds and
            // Unity's Time.timeScale to 1.
            Fever.Reset();
            State.Reset();
            GuiSetting.Reset();
            // EggInfo.Reset picks a new egg colour, which later selects the dinosaur in ClearQuiz;
            // DinoInfo.Reset moves the previously raised dinosaur back to its recorded position.
            EggInfo.Reset();
            DinoInfo.Reset();
            AltarInfo.Reset();

            _randomShuffleDelay = 0.0f;
            // A repeating egg-break check left from a previous ClearQuiz is stopped, so a replayed
            // stage does not keep running it.
            if (null != _updateEggBrokenSE)
            {
                _updateEggBrokenSE.Stop();
            }

            // ランダムシャッフルの使用判定を行う
            var setting = DhRoot.Instance.StageSetting[DhNetDataCenter.SubStage - 1];
            // StageSetting is indexed with SubStage - 1, so SubStage is 1-based and sub-stage 1
            // reads element 0. The flag only gates the periodic shuffle in updateTimer.
            _useRandomShuffle = setting.UseBlockShuffle;

            // クイズ初期化
            StageQuiz.InitStage(DhNetDataCenter.Quizzes);
        }

        //**************************************************
        //
        //**************************************************
        void exitStage()
        {
            // Restores the same static state as resetStage, so leaving mid-stage, even after a
            // failure, leaves clicks enabled and s_isFailed false.
            s_isFailed = false;
            DhStageQuizBlock.s_canClick = true;

            // エフェクトをすべて削除
            DhEffectManager.Instance.DestroyAll(true);

            JSoundManager.Instance.SetBGMPitch(1.0f);

            // Exit hides the egg, dinosaurs and altar; unlike the Reset methods, it picks no new
            // egg colour and does not show the altar.
            EggInfo.Exit();
            DinoInfo.Exit();
            AltarInfo.Exit();

            GuiSetting.Reset();
            // Stops the repeating egg-break check started by ClearQuiz, if there is one.
            if (null != _updateEggBrokenSE)
            {
                _updateEggBrokenSE.Stop();
            }

            // コンボ終了
            GuiSetting.ComboImage.DOKill(true);
            GuiSetting.ComboText.DOKill(true);
            GuiSetting.ComboImage.gameObject.SetActive(false);
        }

        //**************************************************
        //
        //**************************************************
        void updateTimer()
        {
            // The timer moves only while neither IsStopTimer (countdown, stage cleared) nor
            // IsCorrectionTimer is set, and the same zeroed value feeds the shuffle countdown
            // below.
            var deltaTime = State.IsStopTimer || State.IsCorrectionTimer ? 0.0f : DeltaTime;
            // Timer counts down from NState.InitTimer (300 seconds) and is floored at 0.
            State.Timer = UnityEngine.Mathf.Max(State.Timer - deltaTime, 0.0f);
            // While the result screen is active nothing else happens here, so the timeout and
            // shuffle checks stop once a result is shown.
            if (true.Equals(GuiSetting.DhScene_Result.gameObject.activeSelf))
            {
                // リザルト表示中はリターン
            }
            else if (State.Timer <= 0.0f)
            {
                // 時間になったら失敗
                ShowResultPopup(isSuccess: false);
            }
            else
            {
                // Shuffling runs only on stages whose setting enables it, and never during fever.
                if (Fever.IsFever || false == _useRandomShuffle)
                {
                    // なにもしない
                }
                else
                {
                    // _randomShuffleDelay is zeroed on every correct or wrong answer, so a shuffle
                    // fires only after more than _randomShuffleItv (10) seconds of running timer
                    // with no answer, and a fresh 10-second count then begins.
                    _randomShuffleDelay += deltaTime;
                    if (_randomShuffleItv < _randomShuffleDelay)
                    {
                        _randomShuffleDelay = 0.0f;
                        StageQuiz.BlockShuffle();
                    }
                }
            }
        }

        //**************************************************
        //
        //**************************************************
        void updateGameInfo()
        {
            // 残り時間
            var intTimer = (int)State.Timer;
            // Minutes come from integer division and seconds from the remainder: 125.7 seconds
            // becomes 125 and shows as 2 : 05, and 120 shows as 2 : 00.
            var min = (intTimer / 60).ToString();
            var sec = intTimer % 60;
            var strSec = (sec < 10) ? ((sec == 0) ? "00" : "0" + sec.ToString()) : sec.ToString();
            GuiSetting.Timer.text = $"{min} : {strSec}";

            // スコア
            GuiSetting.Score.text = State.GoalScore.ToString();
            // The Score label is written from GoalScore before GoalScore is recomputed, so it
            // trails the interpolation by one frame. ScoreLerpDelay rises by twice DeltaTime and
            // is capped at 1, so the count takes 0.5 seconds: 0.25 seconds after a 100-point
            // answer from 400, the label reads 450.
            State.ScoreLerpDelay = UnityEngine.Mathf.Min(1.0f, State.ScoreLerpDelay + DeltaTime * 2.0f);
            State.GoalScore = (int)UnityEngine.Mathf.Lerp(State.PrevScore, State.Score, State.ScoreLerpDelay);

            // 連続正解のコンボ
            if (Fever.IsCombo)
            {
                // The combo window pauses with IsCorrectionTimer, and also with TimeScale 0
                // through DeltaTime.
                Fever.ComboDelay += State.IsCorrectionTimer ? 0.0f : DeltaTime;
                // フェードアウト演出
                var alpha = UnityEngine.Mathf.Max((NFever.ComboRemainTime - Fever.ComboDelay) / NFever.ComboRemainTime, 0.0f);
                // Alpha falls linearly from 1 to 0 over NFever.ComboRemainTime (10 seconds): at
                // ComboDelay 4 it is (10 - 4) / 10 = 0.6. Each correct answer zeroes ComboDelay
                // and restores full alpha.
                var color = GuiSetting.ComboImage.color;
                color.a = alpha;
                GuiSetting.ComboImage.color = color;
                color = GuiSetting.ComboText.color;
                color.a = alpha;
                GuiSetting.ComboText.color = color;

                // Once more than 10 seconds pass without a correct answer the chain ends, and the
                // next correct answer scores with Combo 0 again.
                if (NFever.ComboRemainTime < Fever.ComboDelay)
                {
                    // 時間になったらリセット
                    Fever.StopCombo();
                    // 非表示にしておく
                    GuiSetting.ComboImage.gameObject.SetActive(false);
                }
            }

            // フィーバーモード
            if (GuiSetting.DhScene_Result.gameObject.activeSelf)
            {
            }
            else
            {
                // Fever timing is skipped while the result screen is active, so the gauge neither
                // drains nor leaves fever behind the popup.
                if (Fever.IsFever)
                {
                    // フィーバー時間で減少
                    Fever.BaseDelay += State.IsCorrectionTimer ? 0.0f : DeltaTime;
                    // When BaseDelay passes 6 seconds the gauge drops straight to 0 rather than
                    // draining gradually, and FinishFever zeroes both gauge fills.
                    if (NFever.BaseRemainTime < Fever.BaseDelay)
                    {
                        Fever.IsFever = false;
                        StageQuiz.SetPoppingBlocks(false);
                        Fever.BaseDelay = 0.0f;
                        Fever.Rate = 0.0f;
                        Fever.ReductionDelay = 0.0f;
                        GuiSetting.FinishFever();

                        // Puts the egg animation speed that EggInfo.Update uses back to 1 from the
                        // fever value of 1.5.
                        EggInfo.AniSpeed = 1.0f;
                    }
                    else
                    {
                        // フィーバー演出
                        var fvUvRect = GuiSetting.FeverFever.uvRect;
                        // Scrolls the fever texture sideways by 0.1 UV units per second of
                        // DeltaTime and wraps the offset with % 0.48, so it repeats about every
                        // 4.8 seconds; StartFever resets x to 0.
                        fvUvRect.x = (fvUvRect.x + DeltaTime * 0.1f) % 0.48f;
                        GuiSetting.FeverFever.uvRect = fvUvRect;
                    }
                }
                else
                {
                    // 時間経過で少しずつ減らす
                    Fever.ReductionDelay += State.IsCorrectionTimer ? 0.0f : DeltaTime;
                    // Outside fever the gauge loses NFever.ReductionRate (0.001) each time more
                    // than one second has built up, floored at 0, so ten idle seconds cost about
                    // 0.01. StopCombo also restarts this counter.
                    if (NFever.ReductionItv < Fever.ReductionDelay)
                    {
                        Fever.Rate = UnityEngine.Mathf.Max(Fever.Rate - NFever.ReductionRate, 0.0f);
                        State.IsTracking = true;
                        Fever.ReductionDelay = 0.0f;
                    }
                }
            }

            // メインはとにかく追従
            GuiSetting.FeverMainGuage.fillAmount = UnityEngine.Mathf.Lerp(GuiSetting.FeverMainGuage.fillAmount, Fever.Rate, DeltaTime * 5.0f);
            // The main gauge eases toward Rate by a factor of DeltaTime * 5, about 0.08 per frame
            // at 60 fps, and holds still when DeltaTime is 0. The text reads 100% for the whole
            // fever and otherwise shows the truncated fill, so 0.456 reads 45%.
            GuiSetting.FeverGuageRate.text = Fever.IsFever ? "100%" : ((int)(GuiSetting.FeverMainGuage.fillAmount * 100.0f)).ToString() + "%";
            // トラッキングは遅れる
            if (State.IsTracking)
            {
                // TrackingDelay counts from the moment IsTracking was set, and for the first 0.5
                // seconds the trailing gauge keeps its old fill.
                State.TrackingDelay += DeltaTime;
                if (0.5f < State.TrackingDelay)
                {
                    // After that it eases toward the main gauge by a factor of DeltaTime * 15 and
                    // snaps to it once it is no longer above it, clearing the flag. While not
                    // tracking it copies the main fill, so it lags only after a drop that set
                    // IsTracking.
                    GuiSetting.FeverTrackingGuage.fillAmount = UnityEngine.Mathf.Lerp(GuiSetting.FeverTrackingGuage.fillAmount, GuiSetting.FeverMainGuage.fillAmount, DeltaTime * 15.0f);
                    if (GuiSetting.FeverTrackingGuage.fillAmount <= GuiSetting.FeverMainGuage.fillAmount)
                    {
                        State.IsTracking = false;
                        State.TrackingDelay = 0.0f;
                        GuiSetting.FeverTrackingGuage.fillAmount = GuiSetting.FeverMainGuage.fillAmount;
                    }
                }
            }
            else
            {
                GuiSetting.FeverTrackingGuage.fillAmount = GuiSetting.FeverMainGuage.fillAmount;
            }
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_Lobby()
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName);

            // もしポーズ中に押された場合は、SEのみ再生したいのでここで初期化
            UnityEngine.Time.timeScale = 1.0f;
            // Unity's Time.timeScale is restored before leaving, because Pause and Help set it to
            // 0; exitStage runs before the scene change, so the stage objects are torn down first.
            exitStage();

            JSceneManager.Instance.ChangeScene<DhScene_Lobby>().WrapErrors();
            GuiSetting.DhScene_Result.gameObject.SetActive(false);
            GuiSetting.HelpPopup.SetActive(false);
            GuiSetting.PausePopup.SetActive(false);
            DhRoot.Instance.Manager.Scene_Lobby.Setting.Popup_StageSelect.SetActive(false);
            // Deactivating this object makes Unity call OnDisable, which runs exitStage a second
            // time after the popups and the lobby stage-select popup are closed.
            this.gameObject.SetActive(false);

            // ステージ情報をリセットして戻る
            DhNetDataCenter.ResetStageInfo();
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_Exit()
        {
            // The click sound is skipped when the result screen reports a selected button;
            // Time.timeScale is then reset as in OnClick_Lobby.
            if (true != GuiSetting.DhScene_Result.IsSelectButton())
            {
                JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName);
            }

            // もしポーズ中に押された場合は、SEのみ再生したいのでここで初期化
            UnityEngine.Time.timeScale = 1.0f;
            exitStage();

            JSceneManager.Instance.ChangeScene<DhScene_Lobby>().WrapErrors();
            GuiSetting.DhScene_Result.gameObject.SetActive(false);
            GuiSetting.HelpPopup.SetActive(false);
            GuiSetting.PausePopup.SetActive(false);
            // Refreshes every lobby sub-stage entry from StageInfos indexed by grade, Stage - 1
            // and sub-stage; Stage is 1-based while the loop index is 0-based.
            for (int i = 0; i < DhNetDataCenter.MaxSubStage; i++)
            {
                DhRoot.Instance.Manager.Scene_Lobby.SubStage.StageInfos[i].InitInfo(DhNetDataCenter.StageInfos[(int)DhNetDataCenter.Grade, DhNetDataCenter.Stage - 1, i]);
            }

            // サブステージ選択に戻る
            DhRoot.Instance.Manager.Scene_Lobby.Setting.Popup_SubStageSelect.SetActive(true);

            // As in OnClick_Lobby, deactivation runs OnDisable and therefore exitStage again, this
            // time after the sub-stage selection popup has been opened.
            this.gameObject.SetActive(false);
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_Help()
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName);
            // Pauses through Unity's Time.timeScale rather than the game's TimeScale, so
            // Time.deltaTime and with it DeltaTime become 0; Onclick_Continue sets it back to 1.
            UnityEngine.Time.timeScale = 0.0f;
            GuiSetting.HelpPopup.SetActive(true);
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_PauseGame()
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName);
            UnityEngine.Time.timeScale = 0.0f;
            // Pauses the same way as OnClick_Help.
            GuiSetting.PausePopup.SetActive(true);
        }

        //**************************************************
        //
        //**************************************************
        public void Onclick_Continue()
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName);
            // Both the pause and help popups resume here, and only the one that is open is closed.
            UnityEngine.Time.timeScale = 1.0f;
            if (GuiSetting.PausePopup.activeSelf)
            {
                GuiSetting.PausePopup.SetActive(false);
            }
            if (GuiSetting.HelpPopup.activeSelf)
            {
                GuiSetting.HelpPopup.SetActive(false);
            }
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_Replay()
        {
            // Restarts in place without disabling the scene: resetStage restores all stage state
            // and starts a new countdown, and the result popup is hidden. HideFeverPopup runs
            // after resetStage, so the 0.1 that NFever.Reset put in Rate ends at 0.
            resetStage();
            HideResultPopup();
            HideFeverPopup();
            GuiSetting.PausePopup.SetActive(false);
        }

        //**************************************************
        //
        //**************************************************
        public void ClearQuiz()
        {
            // _setupTransform is cleared so that the repeating check below grows the dinosaur and
            // schedules the result once per clear.
            _setupTransform = false;

            // Fever blocks stop popping; the fever flag itself is not cleared here.
            StageQuiz.SetPoppingBlocks(false);

            // このタイミングでタイマーは止める
            State.IsStopTimer = true;

            // まずはコンボの演出の非表示
            GuiSetting.ComboImage.DOFade(0.0f, 0.5f).onComplete = () =>
            {
                // The combo badge fades over half a second and is deactivated when the fade
                // completes.
                GuiSetting.ComboImage.gameObject.SetActive(false);
            };

            // 卵の演出
            EggInfo.ChangeTextureAndEggObj(1.0f);
            // Checks every 0.02 seconds whether the broken-egg animation has passed the end of its
            // first play (normalizedTime above 1), and from then on each tick fades the shell
            // pieces. The repeat keeps running until resetStage or exitStage stops it.
            _updateEggBrokenSE = JScheduler.Instance.Repeat(0.02f, () =>
            {
                if (1.0f < EggInfo.EggBrokenAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime)
                {
                    EggInfo.UpdateEggBrokenAlpha();
                    // 卵を割り終わったら実際に湧く
                    if (!_setupTransform)
                    {
                        // On the first tick after the break, the dinosaur at the egg colour's
                        // index is set to three times unit scale, lowered by 0.45 in local space
                        // and starts its Grow state, and the win effect is added.
                        DinoInfo.Animators[(int)EggInfo.CurrentEggColorType].transform.localScale = Vector3.one * 3;
                        DinoInfo.Animators[(int)EggInfo.CurrentEggColorType].transform.localPosition -= new Vector3(0f, 0.45f, 0f);
                        DinoInfo.Animators[(int)EggInfo.CurrentEggColorType].Play("Grow");
                        _setupTransform = true;
                        DhEffectManager.Instance.Add<DhEffectBase>(DhEffectManager.Instance.Prefabs.ResultWin);

                        // 待機くを停止して勝利演出
                        JScheduler.Instance.Schedule(1.0f, () =>
                        {
                            // ステージクリア情報を通信
                            if (NetworkManager.isGuestLogin.Equals(false))
                            {
                                // Guest logins skip the clear report; in both cases the result
                                // popup opens one second after the dinosaur grows.
                                NetworkManager.StageClear((int)DhNetDataCenter.Grade, DhNetDataCenter.Stage, DhNetDataCenter.SubStage);
                            }
                            ShowResultPopup(isSuccess: true);
                        });
                    }
                }
            });
            // These run at once, before any repeat tick: the matching dinosaur starts scaling to
            // 2.5 over one second and is activated. SetActive records its world position before
            // the later 0.45 offset, so DinoInfo.Exit and Reset can put it back.
            DinoInfo.Animators[(int)EggInfo.CurrentEggColorType].transform.DOScale(new Vector3(2.5f, 2.5f, 2.5f), 1.0f);
            DinoInfo.SetActive((int)EggInfo.CurrentEggColorType);
        }

        //**************************************************
        //
        //**************************************************
        public void ShowResultPopup(bool isSuccess)
        {
            // Both outcomes end the fever pitch and egg speed, and the paint screen is closed
            // before the result opens.
            JSoundManager.Instance.SetBGMPitch(1.0f);
            EggInfo.AniSpeed = 1.0f;

            // SEを緩和するために練習帳が表示されている場合は強制的に閉じる
            DhRoot.Instance.OnClick_ClosePaint();

            // s_isFailed makes EggInfo.Update stop the egg at the end of its current loop instead
            // of following TimeScale, and TimeScale 0 halts everything the updater advances.
            s_isFailed = !isSuccess;
            TimeScale = 0;
            GuiSetting.FeverImage?.DOKill(true);
            GuiSetting.FeverImage?.gameObject.SetActive(false);
            GuiSetting.ComboImage.gameObject.SetActive(false);
            GuiSetting.DhScene_Result.SetResult(isSuccess);
            // The score shown is State.Score, not the interpolated GoalScore. Remaining time is
            // written as minutes : seconds, and only a zero seconds value is padded to two digits.
            GuiSetting.ResultScore.text = string.Format("{0}", State.Score);
            GuiSetting.ResultUseItemCount.text = string.Format("{0}", DhStageItem.UseItemCount);
            var min = ((int)State.Timer / 60).ToString();
            var sec = (((int)State.Timer % 60).Equals(0)) ? "00" : ((int)State.Timer % 60).ToString();
            GuiSetting.ResultRemainTime.text = $"{min} : {sec}";
        }

        //**************************************************
        //
        //**************************************************
        public void HideResultPopup()
        {
            GuiSetting.DhScene_Result.gameObject.SetActive(false);
        }

        //**************************************************
        //
        //**************************************************
        public void ShowFeverPopup()
        {
            // Shows the fever image without the shake and fade that StartFever plays.
            GuiSetting.FeverImage?.gameObject.SetActive(true);
        }

        //**************************************************
        //
        //**************************************************
        public void HideFeverPopup()
        {
            // Also empties the gauge rate, and updateGameInfo then eases the gauge fill toward it.
            Fever.Rate = 0.0f;
            GuiSetting.FeverImage?.gameObject.SetActive(false);
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_Rank()
        {
            // Opens the ranking scene over the result and clears the result screen's button
            // selection.
            DhRoot.Instance.Scene_Rank.gameObject.SetActive(true);
            DhRoot.Instance.Scene_Rank.initButton(true);

            // 選択状態の解除
            GuiSetting.DhScene_Result.ResetSelectButton();
        }

        //**************************************************
        //
        //**************************************************
        public void OnClick_OpenPaint()
        {
            DhRoot.Instance.OnClick_OpenPaint();
        }

        //**************************************************
        /*! @brief GUI設定
         */
        [Serializable]
        public class NGuiSetting
        {
            /// <summary>
            /// These references are assigned in the Unity inspector. Apart from IgnoreInputPanel
            /// and CountDownPrefab, which resetStage null-checks, and FeverImage in some callers,
            /// they are used without null checks and must be set.
            /// </summary>
            public GameObject IgnoreInputPanel;
            public GameObject CountDownPrefab;
            public DhScene_Result DhScene_Result;
            public GameObject CutScene;

            public GameObject PausePopup;

            public GameObject FeverRoot;
            public GameObject HelpPopup;
            public GameObject Paint;
            public Text ResultScore;
            public Text ResultUseItemCount;
            public Text ResultRemainTime;
            public Text Timer;
            public Text Score;
            public Text ComboText;
            public Image FeverImage;
            public GameObject VignettingRoot;
            /// <summary>
            /// Every vignette image gets a scale shake in ShakeFeverGui.
            /// </summary>
            public Image[] FeverVignetting;
            /// <summary>
            /// FeverMainGuage follows Fever.Rate and FeverTrackingGuage trails it after a drop;
            /// FinishFever and Reset set both to 0.
            /// </summary>
            public Image FeverMainGuage;
            public Image FeverTrackingGuage;
            public Text FeverGuageRate;
            public Image FeverEggImage;
            /// <summary>
            /// RawImage whose uvRect scrolls during fever; StartFever sets its width to 0.5 and x
            /// to 0.
            /// </summary>
            public RawImage FeverFever;
            public Image ComboImage;

            //**************************************************
            //
            //**************************************************
            public void StartFever()
            {
                // The BGM pitch stays at 1.5 until FinishFever or ShowResultPopup sets it back.
                // The vignette and fever image appear only when FeverImage is assigned; the image
                // shakes and fades to clear over one second, then is hidden and reset to white so
                // the next fever starts opaque.
                JSoundManager.Instance.SetBGMPitch(1.5f);

                if (null != FeverImage)
                {
                    VignettingRoot.gameObject.SetActive(true);
                    FeverImage.gameObject.SetActive(true);
                    FeverImage.transform.DOShakePosition(0.5f, 3.0f, 20, 90, false, true);
                    FeverImage.DOFade(0.0f, 1.0f).onComplete = () =>
                    {
                        FeverImage.gameObject.SetActive(false);
                        FeverImage.color = Color.white;
                    };
                }

                var uvRect = FeverFever.uvRect;
                uvRect.x = 0.0f;
                uvRect.width = 0.5f;
                FeverFever.uvRect = uvRect;
                FeverFever.gameObject.SetActive(true);
            }

            //**************************************************
            //
            //**************************************************
            public void FinishFever()
            {
                // Both gauges drop to 0 at once, and the fever texture, fever image and vignette
                // are hidden.
                JSoundManager.Instance.SetBGMPitch(1.0f);

                FeverMainGuage.fillAmount = 0.0f;
                FeverTrackingGuage.fillAmount = 0.0f;

                if (FeverFever.gameObject.activeSelf)
                {
                    FeverFever.gameObject.SetActive(false);
                }
                if (FeverImage.gameObject.activeSelf)
                {
                    FeverImage.gameObject.SetActive(false);
                }

                // 色を一応戻しておく
                FeverImage.color = Color.white;

                VignettingRoot.gameObject.SetActive(false);
            }

            //**************************************************
            //
            //**************************************************
            public void ShakeFeverGui()
            {
                // A short shake of the vignettes, the egg icon and the fever root; FeverVignetting
                // must be assigned for the loop to run.
                foreach (var img in FeverVignetting)
                {
                    img.transform.DOShakeScale(0.2f, 0.5f, 10, 90.0f, true);
                }
                FeverEggImage.transform.DOShakePosition(0.2f, 15, 30, 90, false, true);
                FeverRoot.transform.DOShakePosition(0.2f, 15, 30, 90, false, true);
            }

            //**************************************************
            //
            //**************************************************
            public void Reset()
            {
                // resetStage and exitStage call this. It zeroes both gauges and writes 0%,
                // completes and kills the tweens on the combo and fever visuals, hides the
                // vignette, fever texture and combo badge, and closes the paint screen.
                FeverMainGuage.fillAmount = 0.0f;
                FeverTrackingGuage.fillAmount = 0.0f;
                FeverGuageRate.text = ((int)(FeverMainGuage.fillAmount * 100.0f)).ToString() + "%";

                ComboImage.DOKill(true);
                ComboText.DOKill(true);
                FeverImage.DOKill(true);
                FeverImage.transform.DOKill(true);
                FeverEggImage.DOKill(true);
                FeverEggImage.transform.DOKill(true);
                FeverRoot.transform.DOKill(true);

                if (VignettingRoot.gameObject.activeSelf)
                {
                    VignettingRoot.gameObject.SetActive(false);
                }
                if (FeverFever.gameObject.activeSelf)
                {
                    FeverFever.gameObject.SetActive(false);
                }
                if (ComboImage.gameObject.activeSelf)
                {
                    ComboImage.gameObject.SetActive(false);
                }

                DhRoot.Instance.OnClick_ClosePaint();
            }
        }

        //**************************************************
        /*! @brief フィーバー情報
         */
        public class NFever
        {
            //**************************************************
            /*! @brief フィーバーフラグ
             */
            public bool IsFever = false;

            //**************************************************
            /*! @brief 基礎の遅延
             */
            public float BaseDelay = 0.0f;

            //**************************************************
            /*! @brief 基礎の失う遅延
             */
            public float BaseReductionDelay = 0.0f;

            //**************************************************
            /*! @brief 連続正解数
             */
            public int Combo = 0;

            //**************************************************
            /*! @brief 連続正解時間
             */
            public float ComboDelay = 0.0f;

            //**************************************************
            /*! @brief 割合
             */
            public float Rate = 0.0f;

            //**************************************************
            /*! @brief 増減処理の遅延
             */
            public float ReductionDelay = 0.0f;

            //**************************************************
            /*! @brief フィーバーの残り時間
             */
            public const float BaseRemainTime = 6.0f;

            //**************************************************
            /*! @brief フィーバーの減る間隔
             */
            public const float BaseReductionItv = 1.0f;

            //**************************************************
            /*! @brief フィーバーへのベースボーナス割合
             */
            public const float BaseBonusRate = 0.12f;

            //**************************************************
            /*! @brief フィーバー中のスコア加算割合
             */
            public const float ScoreBonusRate = 2.0f;

            //**************************************************
            /*! @brief フィーバーの還元割合
             */
            public const float WrongBonusRate = 0.03f;

            //**************************************************
            /*! @brief コンボの残り時間
             */
            public const float ComboRemainTime = 10.0f;

            //**************************************************
            /*! @brief コンボの加算割合
             */
            public const float ComboBonusRate = 0.03f;

            //**************************************************
            /*! @brief 最大コンボ加算割合
             */
            public const float MaxComboBonusRate = 0.2f;

            //**************************************************
            /*! @brief 失う間隔
             */
            public const float ReductionItv = 1.0f;

            //**************************************************
            /*! @brief 還元割合
             */
            public const float ReductionRate = 0.001f;

            //**************************************************
            /*! @brief コンボアップデーター
             */
            public System.Action _comboUpdater = null;

            //**************************************************
            //
            //**************************************************
            public bool IsCombo => 0 < Combo;

            //**************************************************
            //
            //**************************************************
            public void StopCombo()
            {
                // Combo 0 makes IsCombo false, which stops the badge fade, and the reduction timer
                // restarts, so the next idle drain comes a full second later.
                Combo = 0;
                ComboDelay = 0.0f;
                ReductionDelay = 0.0f;
            }

            //**************************************************
            //
            //**************************************************
            public void Reset()
            {
                // Rate starts at 0.1, so each stage begins with a tenth of the gauge filled, while
                // Combo and all delays go to 0.
                IsFever = false;
                BaseReductionDelay = 0.0f;
                BaseDelay = 0.0f;
                Combo = 0;
                ComboDelay = 0.0f;
                Rate = 0.1f;
                ReductionDelay = 0.0f;
            }
        }

        //**************************************************
        /*! @brief ステータス情報
         */
        public class NState
        {
            //**************************************************
            /*! @brief スコア基礎点
             */
            public const int ScoreBonus = 100;

            //**************************************************
            /*! @brief タイマー初期値
             */
            public const float InitTimer = 300.0f;

            //**************************************************
            /*! @brief 追従フラグ
             */
            public bool IsTracking = false;

            //**************************************************
            /*! @brief ゲームタイマー
             */
            public float Timer = 0.0f;

            //**************************************************
            /*! @brief 追従カウント
             */
            public float TrackingDelay = 0.0f;

            //**************************************************
            /*! @brief スコア
             */
            public int Score = 0;

            //**************************************************
            /*! @brief 前回スコア
             */
            public int PrevScore = 0;

            //**************************************************
            /*! @brief ゴールスコア
             */
            public int GoalScore = 0;

            //**************************************************
            /*! @brief スコア補間の進捗
             */
            public float ScoreLerpDelay = 0.0f;

            //**************************************************
            /*! @brief 正解回数
             */
            public int CorrectCount = 0;

            //**************************************************
            /*! @brief タイマー停止フラグ
             */
            public bool IsStopTimer = false;

            //**************************************************
            /*! @brief 修正タイマー
             */
            public bool IsCorrectionTimer = false;

            //**************************************************
            /*! @brief スコアの獲得割合
             */
            public float ScoreBonusRate = 1.0f;

            //**************************************************
            //
            //**************************************************
            public void Reset()
            {
                // Also resets Unity's Time.timeScale, which undoes a Pause or Help left open.
                // Timer returns to InitTimer (300 seconds); IsStopTimer, IsCorrectionTimer and
                // ScoreBonusRate keep their values.
                UnityEngine.Time.timeScale = 1.0f;

                IsTracking = false;
                TrackingDelay = 0.0f;
                Timer = InitTimer;
                Score = 0;
                PrevScore = 0;
                GoalScore = 0;
                ScoreLerpDelay = 0.0f;
                CorrectCount = 0;
            }
        }

        //**************************************************
        /*! @brief 卵情報
         */
        [Serializable]
        public class NEggInfo
        {
            //**************************************************
            /*! @brief 卵の色タイプ
             */
            public enum eEggColor
            {
                /// <summary>
                /// The four colours index the texture arrays and the dinosaur animators, and Max is
                /// their count, which sizes those arrays.
                /// </summary>
                Blue,       //!< 青卵
                Green,      //!< 緑卵
                Purple,     //!< 紫卵
                Yellow,     //!< 黄卵
                Max
            }

            //**************************************************
            /*! @brief 小さい割れ
             */
            public const float SmallBrokenRate = 0.3f;

            //**************************************************
            /*! @brief 大きい割れ
             */
            public const float LargeBrokenRate = 0.7f;

            /// <summary>
            /// The last egg loop position seen while the stage has failed, which Update uses to
            /// detect the wrap into a new loop.
            /// </summary>
            float _prevNormalizedTime = 0.0f;

            //**************************************************
            /*! @brief アニメーション速度
             */
            public float AniSpeed = 1.0f;

            //**************************************************
            /*! @brief 卵
             */
            public Animator EggAnimator;

            //**************************************************
            /*! @brief 卵（割れ）
             */
            public GameObject EggBrokenRoot;
            /// <summary>
            /// Renderer of the whole egg, whose texture changes as answers build up.
            /// EggBrokenAnimator plays the Broken state, and EggBrokenRenderers are the shell
            /// pieces, with null entries skipped.
            /// </summary>
            public MeshRenderer EggMeshRenderer;
            public Animator EggBrokenAnimator;
            public SkinnedMeshRenderer[] EggBrokenRenderers = new SkinnedMeshRenderer[(int)eEggColor.Max];

            //**************************************************
            //
            //**************************************************
            public eEggColor CurrentEggColorType;

            //**************************************************
            //
            //**************************************************
            public Texture[] EggBaseTextures = new Texture[(int)eEggColor.Max];
            public Texture[] EggSmallBrokenTextures = new Texture[(int)eEggColor.Max];
            public Texture[] EggLargeBrokenTextures = new Texture[(int)eEggColor.Max];

            //**************************************************
            //
            //**************************************************
            void changeTexture(Texture texture)
            {
                // Renderer.material returns this renderer's own material instance, so the shared
                // asset is not changed. Every non-null shell piece gets the same texture, so the
                // pieces match the egg when it breaks.
                var material = EggMeshRenderer.material;
                material.mainTexture = texture;
                EggMeshRenderer.material = material;

                foreach (var renderer in EggBrokenRenderers)
                {
                    if (null == renderer)
                    {
                        continue;
                    }
                    material = renderer.material;
                    material.mainTexture = texture;
                    renderer.material = material;
                }
            }

            //**************************************************
            //
            //**************************************************
            public void UpdateEggBrokenAlpha()
            {
                // Returns while the broken egg is not shown. Each call lowers alpha by 2 ×
                // Time.deltaTime rather than by the 0.02-second repeat interval, so a piece goes
                // from 1 to 0 in about 0.5 seconds, and Unity's Time.timeScale 0 halts the fade.
                if (false == EggBrokenAnimator.gameObject.activeSelf)
                {
                    return;
                }

                foreach (var renderer in EggBrokenRenderers)
                {
                    if (null == renderer)
                    {
                        continue;
                    }

                    var color = renderer.material.GetColor("_Color");
                    color.a = UnityEngine.Mathf.Max(color.a - Time.deltaTime * 2.0f, 0.0f);
                    // When a piece reaches 0, the whole broken root is hidden and its animator
                    // disabled; the outline alpha follows the body alpha.
                    if (color.a <= 0.0f && EggBrokenRoot.activeSelf)
                    {
                        EggBrokenRoot.SetActive(false);
                        EggBrokenAnimator.enabled = false;
                    }

                    renderer.material.SetColor("_Color", color);
                    renderer.material.SetColor("_OutlineColor", new Color(0, 0, 0, color.a));
                }
            }

            //**************************************************
            //
            //**************************************************
            public void Exit()
            {
                // 一旦隠す
                EggAnimator.gameObject.SetActive(false);
                // Exit leaves the egg and the broken pieces hidden, sets both speeds back to 1,
                // re-enables both animators and turns the pieces back to white with a black
                // outline, undoing the fade.
                EggAnimator.speed = 1.0f;
                AniSpeed = 1.0f;
                EggAnimator.enabled = true;
                EggBrokenAnimator.gameObject.SetActive(false);
                EggBrokenRoot.SetActive(false);
                EggBrokenAnimator.enabled = true;
                // 演出も消しておく
                foreach (var renderer in EggBrokenRenderers)
                {
                    if (null == renderer)
                    {
                        continue;
                    }

                    renderer.material.SetColor("_Color", Color.white);
                    renderer.material.SetColor("_OutlineColor", Color.black);
                }
            }

            //**************************************************
            //
            //**************************************************
            public void Reset()
            {
                // 卵色決定
                CurrentEggColorType = (eEggColor)JUtil.RandomRange(0, (int)NEggInfo.eEggColor.Max);
                // Picks a random colour and applies its unbroken texture; the same index later
                // selects the dinosaur in ClearQuiz.
                changeTexture(EggBaseTextures[(int)CurrentEggColorType]);

                // 卵表示
                EggAnimator.gameObject.SetActive(true);
                EggAnimator.speed = 1.0f;
                AniSpeed = 1.0f;
                EggAnimator.enabled = true;
                EggBrokenAnimator.gameObject.SetActive(false);
                // Unlike Exit, the broken root stays active while its animator object stays
                // hidden, so ChangeTextureAndEggObj only has to activate the animator object when
                // the egg breaks.
                EggBrokenRoot.SetActive(true);
                EggBrokenAnimator.enabled = true;
                // 演出も消しておく
                foreach (var renderer in EggBrokenRenderers)
                {
                    if (null == renderer)
                    {
                        continue;
                    }

                    renderer.material.SetColor("_Color", Color.white);
                    renderer.material.SetColor("_OutlineColor", Color.black);
                }
            }

            //**************************************************
            //
            //**************************************************
            public void Update()
            {
                // Runs once in OnEnable and then every frame from the updater. While the stage has
                // failed, the speed is left as it is until the loop wraps, when normalizedTime % 1
                // drops (for example from 0.98 to 0.02) and the animator is stopped.
                if (true == EggAnimator.gameObject.activeSelf)
                {
                    if (s_isFailed)
                    {
                        var currentInfo = EggAnimator.GetCurrentAnimatorStateInfo(0);
                        var normalizedTime = (currentInfo.normalizedTime % 1);

                        // アニメーションが一周したらピタ止め
                        if ((0 < normalizedTime) && (normalizedTime < _prevNormalizedTime))
                        {
                            EggAnimator.speed = 0.0f;
                        }
                        _prevNormalizedTime = normalizedTime;
                    }
                    else
                    {
                        // Otherwise the speed is AniSpeed times TimeScale: 1.5 in fever, and 0
                        // during the countdown or after a result is shown.
                        EggAnimator.speed = AniSpeed * TimeScale;
                    }
                }
            }

            //**************************************************
            //
            //**************************************************
            public void ChangeTextureAndEggObj(float rate)
            {
                // rate is the solved fraction CorrectCount / AllAnswerCount, checked from the
                // highest threshold down. With 10 answers, answers 3 to 6 (0.3 to 0.6) use the
                // small crack and 7 to 9 the large crack, and the tenth (1.0) swaps the egg for
                // the broken animator playing Broken. Below 0.3 nothing changes.
                if (1.0f <= rate)
                {
                    // 割り終わったら卵を非表示に
                    EggAnimator.gameObject.SetActive(false);
                    EggBrokenAnimator.gameObject.SetActive(true);
                    EggBrokenAnimator.Play("Broken");
                }
                else if (LargeBrokenRate <= rate)
                {
                    // 一定以上解いたら大きい割れに更新
                    changeTexture(EggLargeBrokenTextures[(int)CurrentEggColorType]);
                }
                else if (SmallBrokenRate <= rate)
                {
                    changeTexture(EggSmallBrokenTextures[(int)CurrentEggColorType]);
                }
            }
        }

        //**************************************************
        /*! @brief 恐竜情報
         */
        [Serializable]
        public class NDinoInfo
        {
            //**************************************************
            //
            //**************************************************
            public Animator[] Animators = new Animator[(int)NEggInfo.eEggColor.Max];

            //**************************************************
            //
            //**************************************************
            public void SetActive(int index)
            {
                // Out-of-range indexes are ignored. The activated animator's world position is
                // stored with its index, so Exit and Reset can move it back.
                if (0 <= index && index < (int)NEggInfo.eEggColor.Max)
                {
                    Animators[index].gameObject.SetActive(true);
                    OriPairInfo = (index, Animators[index].transform.position);
                }
            }

            //**************************************************
            //
            //**************************************************
            public (int index, Vector3 pos) OriPairInfo = (-1, Vector3.zero);

            //**************************************************
            //
            //**************************************************
            public void Exit()
            {
                // Hides every dinosaur and restores unit scale, so every Animators entry must be
                // assigned. The dinosaur last recorded by SetActive then returns to its stored
                // position; OriPairInfo starts at index -1, so nothing moves before the first
                // clear.
                foreach (var animator in Animators)
                {
                    if (true == animator.gameObject.activeSelf)
                    {
                        animator.gameObject.SetActive(false);
                    }
                    animator.transform.localScale = Vector3.one;
                }

                // まれにぬるっと移動するので、ぴょんっと戻す
                if (0 <= OriPairInfo.index && OriPairInfo.index < (int)NEggInfo.eEggColor.Max)
                {
                    Animators[OriPairInfo.index].transform.position = OriPairInfo.pos;
                }
            }

            //**************************************************
            //
            //**************************************************
            public void Reset()
            {
                // Runs the same steps as Exit, called when a stage starts.
                foreach (var animator in Animators)
                {
                    if (true == animator.gameObject.activeSelf)
                    {
                        animator.gameObject.SetActive(false);
                    }
                    animator.transform.localScale = Vector3.one;
                }

                // まれにぬるっと移動するので、ぴょんっと戻す
                if (0 <= OriPairInfo.index && OriPairInfo.index < (int)NEggInfo.eEggColor.Max)
                {
                    Animators[OriPairInfo.index].transform.position = OriPairInfo.pos;
                }
            }
        }

        //**************************************************
        /*! @brief 祭壇情報
         */
        [Serializable]
        public class NAltarInfo
        {
            //**************************************************
            //
            //**************************************************
            public GameObject Altar;

            //**************************************************
            //
            //**************************************************
            public void Exit()
            {
                // Exit hides the altar, and Reset shows it again at the next stage start.
                if (Altar.gameObject.activeSelf)
                {
                    Altar.SetActive(false);
                }
            }

            //**************************************************
            //
            //**************************************************
            public void Reset()
            {
                if (false == Altar.gameObject.activeSelf)
                {
                    Altar.SetActive(true);
                }
            }
        }
    }
}
