/*
 * Loads a fresh copy of the example's scene for each test, resets the shared static data the scene
 * reads, and drives it with text commands through a Player whose replies go to Output. Unity log
 * messages are collected into two static lists. Run sends commands one at a time and fails the
 * test if a command's own output has a line starting with "no ", "unknown" or "usage". The helpers
 * build on Run: choosing a stage, starting a round, finding a matching or mismatching pair of
 * blocks, and answering a pair.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Zensator;
using Zensator.DinoHatchery;

namespace Tests
{
    /// <summary>
    /// The example's scene, started fresh, driven by the example's own commands.
    /// </summary>
    internal class Game
    {
        /// <summary>
        /// These lists are static, so every Game shares them. Each constructor clears them, so they
        /// hold only messages logged since the latest Game was built.
        /// </summary>
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<string> Logs = new List<string>();

        /// <summary>
        /// A static constructor runs once, so the handler is subscribed only once however many
        /// Games are built. LogType.Log goes to Logs, and every other type goes to Errors.
        /// </summary>
        static Game()
        {
            Application.logMessageReceived += (message, stack, type) =>
            {
                (type == LogType.Log ? Logs : Errors).Add(message);
            };
        }

        public readonly Player Player;
        public readonly StringWriter Output = new StringWriter();

        public Game(string url = "")
        {
            // Shared state is reset before the scene loads, so a test does not depend on what
            // earlier tests did. Seeding Random with 1 makes random draws repeat from run to run.
            // The lists are cleared before Scene.Load, so messages logged while the scene loads
            // are kept.
            DhNetDataCenter.IsGuest = false;
            DhNetDataCenter.User = new DhNetData_User();
            DhNetDataCenter.Quizzes.Clear();
            Application.absoluteURL = url;
            UnityEngine.Random.InitState(1);
            Errors.Clear();
            Logs.Clear();
            Player = new Player(Scene.Load(), Output);
            Player.Wait(0.1f);
        }

        public DhScene_Lobby Lobby => DhRoot.Instance.Scene_Lobby;
        public DhScene_MainGame Main => DhRoot.Instance.Scene_MainGame;
        public DhScene_Lobby.NSetting Popups => Lobby.Setting;
        public AudioSource Music => JSoundManager.Instance.BGMSource;
        public List<AudioClip> Effects => JSoundManager.Instance.EffectSource.Played;

        public void Run(params string[] lines)
        {
            foreach (var line in lines)
            {
                // The output length before the command marks where that command's replies begin.
                // Only that slice is checked, and (?m) lets ^ match at the start of every line in
                // it.
                var before = Output.ToString().Length;
                Player.Run(line);
                Assert.DoesNotMatch(@"(?m)^(no |unknown|usage)", Output.ToString().Substring(before));
            }
        }

        public void Wait(float seconds) => Player.Wait(seconds);

        /// <summary>
        /// Fails if any warning, error or other non-Log message has been logged since the
        /// constructor.
        /// </summary>
        public void NoErrors() => Assert.Empty(Errors);

        /// <summary>Signs in as guest and opens the sub-stage list of that grade and stage.</summary>
        public void ChooseStage(int grade, int stage)
        {
            // The 0.4-second waits cover the delay before the next list opens. LobbyTests shows
            // that list still closed at 0.2 seconds and open at 0.4.
            Run("click DhScene_Lobby OnClick_GuestLogin", $"click DhScene_Lobby OnClick_GradeSelect {grade}", "wait 0.4",
                $"click DhScene_Lobby OnClick_StageSelect {stage}", "wait 0.4");
        }

        /// <summary>Starts a round and waits until its blocks are face up.</summary>
        public void StartRound(int grade, int stage, int subStage)
        {
            ChooseStage(grade, stage);
            Run($"click DhScene_Lobby OnClick_SubStageSelect {subStage}");
            Wait(11f);
        }

        public List<DhStageQuizBlock> Blocks => DhRoot.Instance.StageQuiz.Blocks;

        /// <summary>
        /// The click target uses the block's index in Blocks. A block not in the list gives index
        /// -1.
        /// </summary>
        public string Path(DhStageQuizBlock block) => "StageBlockRoot/" + Blocks.IndexOf(block);

        /// <summary>Two open blocks that match, as the game's own Compare judges them.</summary>
        public (DhStageQuizBlock, DhStageQuizBlock) MatchingPair(bool iceToo = false)
        {
            // Open means not yet answered. Ice blocks are left out unless iceToo is set.
            var open = Blocks.Where(b => !b.IsAnswer && (iceToo || b.BlockData.BlockType != eBlockType.Ice)).ToList();
            // Tries the ordered pairs and returns the first one Compare accepts. For open blocks
            // [A, B, C] where only B and C match, it tries (A,B), (A,C) and (B,A), then returns
            // (B,C). First throws if no pair matches.
            return open.SelectMany(a => open.Where(b => a != b && DhStageQuizData.Compare(a.BlockData, b.BlockData)).Select(b => (a, b))).First();
        }

        /// <summary>
        /// Uses the same filter as MatchingPair without ice, but returns the first pair that
        /// Compare rejects. First throws if every open pair matches.
        /// </summary>
        public (DhStageQuizBlock, DhStageQuizBlock) WrongPair() =>
            Blocks.Where(b => !b.IsAnswer && b.BlockData.BlockType != eBlockType.Ice).SelectMany(a => Blocks.Where(b => a != b && !b.IsAnswer
                && b.BlockData.BlockType != eBlockType.Ice && !DhStageQuizData.Compare(a.BlockData, b.BlockData)).Select(b => (a, b))).First();

        public void Pick(DhStageQuizBlock a, DhStageQuizBlock b)
        {
            Run($"click {Path(a)} OnClick_Item", $"click {Path(b)} OnClick_Item");
        }

        /// <summary>Answers one matching pair, then waits until the board takes clicks again.</summary>
        public void Answer()
        {
            var (a, b) = MatchingPair();
            Pick(a, b);
            Wait(0.4f);
            // Checks s_canClick frame by frame, stopping after 300 frames. At that cap the loop
            // ends without failing the test.
            for (int i = 0; i < 300 && !DhStageQuizBlock.s_canClick; i++) Wait(Player.FrameTime);
        }
    }
}
