/*
 * Tutorial popup driven by button callbacks. OK types out the game description letter by letter
 * with DOText, and each completion reveals the next hint. The player then picks two
 * DhTutorialQuizBlock objects. The static AddQuizBlock judges the pair and, after a correct
 * answer, moves on to the fever, item and block descriptions. The selection set and CanSelect are
 * static and shared with the blocks, and the delayed callbacks reach the UI through the static
 * Instance set in Awake.
 */
using Zensator.DinoHatchery;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    public class DhTutorial : DhBaseObject
    {
        public static DhTutorial Instance;

        public GameObject Popup_OkCancle;                               // Y/N 버튼
        public GameObject Popup_GameDesc;                               // 게임 설명

        public GameObject ControlDesc;                                  // 문제 선택 설명
        public Text Desc;                                               // 설명 텍스트
        public Text NextDesc;                                           // 다음 수순 설명

        public GameObject Blocking;                                     // 블록킹화면

        public GameObject Paint;                                        // 필기구
        public Text AnswerDesc;                                         // 결과 텍스트
        /// <summary>
        /// Once it reaches two entries, selection is locked until the delayed callback clears it.
        /// </summary>
        private static HashSet<DhTutorialQuizBlock> selectQuizBlocks // 선택된 문제블럭
            = new HashSet<DhTutorialQuizBlock>();
        /// <summary>
        /// Read by DhTutorialQuizBlock.OnClick_Block; while false, clicks are ignored.
        /// </summary>
        public static bool CanSelect;

        public GameObject FeverDesc;                                    // 피버 설명

        public Text FeverText;                                          // 피버 설명텍스트
        public GameObject FeverGuageDesc;                               // 피버게이지 설명
        public GameObject ItemDesc;                                     // 아이템 설명

        public GameObject[] ItemGOs = new GameObject[3];
        public Text[] ItemTexts = new Text[3];
        public GameObject BlockDescButton;
        public GameObject BlockDesc;
        public GameObject Popup_TutorialEnd;

        public GameObject PaintActing;
        public GameObject BrushActing;
        public GameObject ArrowActing;

        /// <summary>
        /// Seconds per character for every DOText, so a 50-character text takes 2 s to type.
        /// </summary>
        private const float _itv = 0.04f;
        public void Awake()
        {
            Instance = this;
        }
        public void OnEnable()
        {
            // Resets every panel to the opening yes/no popup and unlocks selection.
            CanSelect = true;
            Popup_OkCancle.SetActive(true);
            Popup_GameDesc.SetActive(false);

            ControlDesc.SetActive(false);
            FeverDesc.SetActive(false);
            FeverGuageDesc.SetActive(false);
            ItemDesc.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                ItemGOs[i].SetActive(false);
                ItemTexts[i].text = "";
            }
            BlockDescButton.SetActive(false);
            BlockDesc.SetActive(false);
            Popup_TutorialEnd.SetActive(false);
            AnswerDesc.gameObject.SetActive(false);
        }

        public static void AddQuizBlock(DhTutorialQuizBlock qb)
        {
            // HashSet.Add returns false for a block already selected, so a repeat is ignored.
            if (selectQuizBlocks.Add(qb) == false)
                return;

            // Only the second selection triggers judging, and it first locks further clicks.
            if (selectQuizBlocks.Count == 2)
            {
                CanSelect = false;

                var isAnswer = false;

                // qb itself is skipped, so the other block is judged against qb; both branches
                // break after it.
                foreach (var q in selectQuizBlocks)
                {
                    if (q == qb)
                        continue;
                    if (q.IsAnswer(qb))
                    {
                        JSoundManager.Instance.PlayEffectSync(DhBase.AnswerSoundFileName, 0.9f, 0);
                        isAnswer = true;
                        q.Turn();
                        qb.Turn();
                        break;
                    }
                    else
                    {
                        JSoundManager.Instance.PlayEffectSync(DhBase.WrongBlockSoundFileName, 0.9f, 0);
                        q.Shake();
                        qb.Shake();
                        break;
                    }
                }
                // After 0.2 s, the result text appears, Blocking covers the screen, highlights are
                // hidden and the selection is emptied.
                JScheduler.Instance.Schedule(0.2f, () =>
                {
                    Instance.AnswerDesc.text = "";
                    Instance.AnswerDesc.gameObject.SetActive(true);
                    Instance.Blocking.SetActive(true);
                    // Blue with a success message for a match; red with a retry message otherwise.
                    var col = isAnswer ? Color.blue : Color.red;
                    var desc = isAnswer ? "정답입니다 !!" : "오답입니다 !!\n다시 풀어보세요!!";
                    Instance.AnswerDesc.color = col;
                    Instance.AnswerDesc.text = desc;
                    foreach (var q in selectQuizBlocks)
                    {
                        q.Selected.SetActive(false);
                    }

                    selectQuizBlocks.Clear();
                    // Two seconds later the result text hides and selection unlocks. Blocking
                    // stays on only after a correct answer, while the fever description begins;
                    // after a wrong answer it is lifted so the player can retry.
                    JScheduler.Instance.Schedule(2f, () =>
                    {
                        Instance.AnswerDesc.gameObject.SetActive(false);
                        Instance.Blocking.SetActive(isAnswer);
                        if (isAnswer)
                        {
                            Instance.feverDesc();
                        }
                        CanSelect = true;
                    });
                });
            }
        }

        public static void RemoveQuizBlock(DhTutorialQuizBlock qb)
        {
            selectQuizBlocks.Remove(qb);
        }

        private void feverDesc()
        {
            ControlDesc.SetActive(false);
            FeverDesc.SetActive(true);
            var desc = "문제를 맞힐 경우 피버 게이지가 증가하고" +
                        "\n틀릴 경우 피버 게이지가 감소합니다." +
                        "\n\n게이지가 전부 차게 되면 피버 모드가 발동하며" +
                        "\n피버 상태에는 획득점수와 속도가 증가합니다.";
            FeverText.text = "";
            // The gauge description appears only after the whole fever text has been typed.
            FeverText.DOText(desc, desc.Length * _itv, true, ScrambleMode.None).onComplete = 
                ()=> FeverGuageDesc.SetActive(true);
        }

        public void OnClick_OK()
        {
            Popup_OkCancle.SetActive(false);
            Popup_GameDesc.SetActive(true);
            ControlDesc.SetActive(true);
            // Input stays blocked while the description types; its completion lifts Blocking,
            // shows the pen and brush hints, and chains NextDescFunc.
            Blocking.SetActive(true);
            PaintActing.SetActive(false);
            BrushActing.SetActive(false);
            ArrowActing.SetActive(false);

            var desc = "블럭에는 문제 혹은 답이 적혀 있습니다." +
                      "\n문제를 풀고 정답을 찾으세요." +
                      "\n\n문제와 답이 적힌 블럭을 선택하세요." +
                      "\n\n연필아이콘을 클릭하면 노트가 나옵니다.";
            Desc.text = "";
            Desc.DOText(desc, desc.Length * _itv, true, ScrambleMode.None).onComplete =
                () =>
                {
                    Blocking.SetActive(false);
                    PaintActing.SetActive(true);
                    BrushActing.SetActive(true);
                    NextDescFunc();
                };
        }

        public void NextDescFunc()
        {
            var desc = "예시 문제를 풀어보세요." +
                       "\n계산 결과가 똑같은 블럭들을 클릭하세요." +
                       "\n\n암산이 어렵다면 필기를 해보세요.";
            // The arrow hint appears only once this text finishes typing.
            NextDesc.DOText(desc, desc.Length * _itv, true, ScrambleMode.None).onComplete =
                () => ArrowActing.SetActive(true);
        }
        public void OnClick_Cancel()
        {
            // The static Instance and the lobby's reference are cleared before the object is
            // destroyed, so later code sees null instead of a destroyed tutorial.
            Instance = null;
            DhScene_Lobby.Instance.Setting.Popup_Tutorial = null;
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        public void OnClick_OpenPaint()
        {
            Paint.SetActive(true);
            PaintActing.SetActive(false);
        }
        public void OnClick_ClosePaint()
        {
            Paint.SetActive(false);
        }

        public void OnClick_ItemDesc()
        {
            FeverDesc.SetActive(false);
            ItemDesc.SetActive(true);
            ItemGOs[0].SetActive(true);
            var desc1 = "획득 점수를 두배로 증가시키는 아이템입니다.";
            var desc2 = "제한 시간이 감소하는 것을 멈추는 아이템입니다.";
            var desc3 = "정답 블럭 두개를 보여주는 아이템입니다.";

            // Texts are emptied first, so reopening the panel starts every line from blank.
            for(int i = 0; i < 3; i++)
            {
                ItemTexts[i].text = "";
            }

            // Each item line starts typing only after the previous one finishes; the block
            // description button appears after the third.
            ItemTexts[0].DOText(desc1, desc1.Length * _itv, true, ScrambleMode.None).onComplete =
                () =>
                {
                    ItemGOs[1].SetActive(true);
                    ItemTexts[1].DOText(desc2, desc2.Length * _itv, true, ScrambleMode.None).onComplete =
                        () =>
                        {
                            ItemGOs[2].SetActive(true);
                            ItemTexts[2].DOText(desc3, desc3.Length * _itv, true, ScrambleMode.None).onComplete =
                                () =>
                                {
                                    BlockDescButton.SetActive(true);
                                };
                        };
                };
        }

        public void OnClick_BlockDesc()
        {
            ItemDesc.SetActive(false);
            BlockDesc.SetActive(true);
        }

        public void OnClick_Exit()
        {
            Popup_GameDesc.SetActive(false);
            Popup_TutorialEnd.SetActive(true);
        }
    }
}
