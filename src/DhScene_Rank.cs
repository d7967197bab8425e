/*
 * Shows a ranking screen: every enable clears the list, fills the player's row and builds a fresh
 * set of rank items under the content object. The back button returns to the lobby's stage select
 * only when the game's result screen is not open, and hides this screen in both cases. Replay
 * reactivates the main game and resets its state directly.
 */
namespace Zensator.DinoHatchery
{
    using System;
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.Scripting;
    using UnityEngine.UI;

    [Preserve]
    public class DhScene_Rank : JScene
    {
        [Serializable]
        public class NSetting
        {
            public GameObject ListItem;
            public GameObject ScrollViewGo;
            public GameObject ContentGo;
            public Text MyID;
            public Text MyRank;
            public Text MyScore;
            public Button Exit;
            public Button Replay;
            public Button Result;
        }
        
        public NSetting Setting = new NSetting();
        public List<DhListItem_Rank> RankLst = new List<DhListItem_Rank>();
        // ------------------------------------------------

        public void Awake()
        {
        }
        public override void OnEnable()
        {
            base.OnEnable();
            InitRankScene();
        }

        public void OnClick_Back()
        {
            // 랭킹에서 게임으로 돌아갈 수 있는 루트가 다르다.
            if (!DhRoot.Instance.Manager.Scene_MainGame.GuiSetting.DhScene_Result.gameObject.activeSelf)
            {
                //From lobby start.
                JSceneManager.Instance.ChangeScene<DhScene_Lobby>().WrapErrors();
                // Opens stage select on the lobby so the player lands back on stage choice.
                DhRoot.Instance.Scene_Lobby.Setting.Popup_StageSelect.SetActive(true);
            }

            DhRoot.Instance.Scene_Rank.gameObject.SetActive(false);
        }

        public void OnClick_Result()
        {
            return;
        }

        public void OnClick_Replay()
        {
            // 바로 재시작하기 때문에 페이드인을 쓰지 않음
            DhRoot.Instance.Scene_MainGame.gameObject.SetActive(true);
            DhRoot.Instance.Scene_MainGame.State.Reset();
        }

        public void InitRankScene()
        {
            // 목록 초기화.
            RankLst.Clear();

            // Old items are destroyed before rebuilding so repeated enables do not stack lists.
            // Destroy is deferred to the end of the frame, so the old items still exist while the
            // new ones are created.
            foreach (DhListItem_Rank item in Setting.ContentGo.GetComponentsInChildren<DhListItem_Rank>())
            {
                Destroy(item.gameObject);
            }

            initMyInfo(1, 999999, "홍 길동");
            initRankList();
        }

        /// <summary>
        /// Writes rank, score and ID as text; initRankList later reads rank and ID back from these
        /// fields, so this must run first.
        /// </summary>
        public void initMyInfo(int rank, int score, string id)
        {
            Setting.MyRank.text = rank.ToString();
            Setting.MyScore.text = score.ToString();
            Setting.MyID.text = id;
        }

        /// <summary>
        /// A lobby value of true hides the Replay and Result buttons; false shows both.
        /// </summary>
        public void initButton(bool lobby = false)
        {
            if (lobby)
            {
                Setting.Replay.gameObject.SetActive(false);
                Setting.Result.gameObject.SetActive(false);
            }
            else
            {
                Setting.Result.gameObject.SetActive(true);
                Setting.Replay.gameObject.SetActive(true);
            }
        }

        public void initRankList()
        {
            // Runs for i = 1 to 99, creating 99 items. Each item receives the rank parsed back
            // from the MyRank text, the ID text and i.
            for (int i = 1; i < 100; ++i)
            {
                DhListItem_Rank rankItem = Instantiate(Setting.ListItem, Setting.ContentGo.transform).GetComponent<DhListItem_Rank>();
                RankLst.Add(rankItem);
                rankItem.InitItem(Setting.MyRank.text.ToInt(), Setting.MyID.text, i);
            }
        }

    }
}
