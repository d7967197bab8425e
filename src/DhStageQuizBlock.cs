/*
 * Drives one tile of a quiz grid: it builds the tile's face from digit and symbol prefabs
 * described by a DhBlockData, flips the tile between back and front, and shows selection, hint,
 * trap, ice and tint states. Initialize or ChangeBlockData stores the data and calls
 * makeFontImage, which instantiates prefabs under FontRoot and then shifts and sizes them so the
 * row or fraction is centred in the cell. Three scheduled events created in Awake do the per-tick
 * animation: the Y-axis flip, the pulsing hint alpha and the trap overlay alpha. ReverseBlock,
 * ShowHint and StartBlock start them, and Answer and OnDestroy stop them. The statics s_canClick,
 * TrapBlockAlpha, Width and Height are shared by every block, and OnClick_Item reports each
 * selection toggle to Scene_MainGame.CheckQuizAnswer.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    /// <summary>
    /// Awake must run before Initialize, ChangeBlockData, ShowHint or ReverseBlock, because each of
    /// those calls into a scheduled event that Awake creates.
    /// </summary>
    public class DhStageQuizBlock : DhBaseObject
    {
        // 배경
        public GameObject Selection;
        /// <summary>
        /// Active while the back face is up; IsBack reads it, and the flip toggles it when the
        /// angle crosses 90 degrees.
        /// </summary>
        public GameObject BackObj;
        /// <summary>
        /// Parent of every instantiated glyph; makeFontImage lays out its children by index, and
        /// the flip activates it only once the tile turns past 90 degrees toward the front.
        /// </summary>
        public GameObject FontRoot;
        /// <summary>
        /// Holding parent that old glyphs are moved under before they are destroyed, so they stop
        /// counting as FontRoot children at once.
        /// </summary>
        public Transform WaitDestroy;

        /// <summary>
        /// Phase of the hint pulse; grows on each hint tick and is reset to 0 by ShowHint.
        /// </summary>
        private float _radian;
        /// <summary>
        /// Flip progress from 0 to 1, clamped at 1 by the flip tick and set back to 0 when a flip
        /// lands or Initialize runs.
        /// </summary>
        private float _easeDelay;
        /// <summary>
        /// Awake starts the block at this angle, which is also where a backward flip lands.
        /// </summary>
        private const float StartRotY = 180f;
        private const float EndRotY = 0f;

        // 색보정
        public Image FrameImage;
        public Image HintIndicatorImage;
        public Image TrapFrameImage;
        public Image TrapBackImage;
        public Image IceImage;

        // 색상
        private static Color s_FrontColor = new Color(66 / 255.0f, 56 / 255.0f, 82 / 255.0f);
        /// <summary>
        /// Frame tints for the back face and, on the line above, the front face; the flip writes
        /// one or the other at its 90 degree point unless a color type tween owns the frame.
        /// </summary>
        private static Color s_BackColor = new Color(22 / 255.0f, 19 / 255.0f, 30 / 255.0f);
        /// <summary>
        /// Frame tints used by SetBlockColorType for Fever1 and Fever2.
        /// </summary>
        private static Color s_FeverColor1 = new Color(1, 172 / 255.0f, 14 / 255.0f);
        private static Color s_FeverColor2 = new Color(1, 64 / 255.0f, 8 / 255.0f);
        private static Color s_HintColor = new Color(141 / 255.0f, 1, 0);
        /// <summary>
        /// Shared by every block: while false, OnClick_Item ignores all clicks.
        /// </summary>
        public static bool s_canClick = true;
        /// <summary>
        /// Written onto both trap images on every trap tick, so a change here reaches all running
        /// trap overlays on their next tick.
        /// </summary>
        public static float TrapBlockAlpha = 0.5f;

        // Effect
        private JScheduledEvent _reverseBlockSE, _hintBlockSE, _trapBlockSE;
        /// <summary>
        /// Floor of the hint pulse alpha, so the indicator never fades fully out while pulsing.
        /// </summary>
        public const float MinHintAlpha = 0.1f;
        public const float MaxHintAlpha = 1f;
        /// <summary>
        /// Set by ReverseBlock to the inverse of its answer flag; only when true does a finished
        /// flip fire OnCompleteReverse.
        /// </summary>
        private bool _useCompleteReverseEvent = false;
        /// <summary>
        /// One-shot callback: the flip tick invokes it when a flip lands and then clears it, so a
        /// caller must assign it again for each flip.
        /// </summary>
        public Action OnCompleteReverse = null;

        // 데이터
        private DhBlockData _blockData;
        /// <summary>
        /// Glyph edge length shared by all blocks; makeFontImage may shrink it per block to fit the
        /// cell, and the comparison layout uses it minus 4.
        /// </summary>
        public static int Width = 24;
        public static int Height = 24;
        /// <summary>
        /// Overlap between neighbouring glyphs: each next glyph is placed size minus Spacing
        /// further along, 21 units at size 24.
        /// </summary>
        private const int Spacing = 3;

        /// <summary>
        /// True while a color type owns the frame tint, so the flip leaves FrameImage color alone;
        /// only a completed Default tween clears it.
        /// </summary>
        private bool _changeColor = false;
        /// <summary>
        /// Hint, selection and face state are read straight from the active flags of their objects,
        /// so they also reflect any direct SetActive call.
        /// </summary>
        public bool IsShowHint => HintIndicatorImage.gameObject.activeSelf;
        public bool IsSelected => Selection.activeSelf;
        public bool IsBack => BackObj.activeSelf;
        /// <summary>
        /// Direction of the current flip: true turns toward the front, false toward the back; the
        /// flip sets it back to false once a front flip lands.
        /// </summary>
        public bool RunFront { get; set; } = false;
        public DhBlockData BlockData => _blockData;
        /// <summary>
        /// Puts the block in its back-facing pose and creates the three scheduled events; the null
        /// checks keep a second call from replacing events that already exist.
        /// </summary>
        public void Awake()
        {
            // 값초기화.
            _easeDelay = 0;
            transform.rotation = Quaternion.Euler(0, StartRotY, 0);

            if (null != FrameImage)
            {
                // The frame color follows whichever face BackObj says is up at creation.
                FrameImage.color = (IsBack) ? s_BackColor : s_FrontColor;
            }

            if (null != HintIndicatorImage)
            {
                HintIndicatorImage.color = s_HintColor;
            }

            if (null == _reverseBlockSE)
            {
                // Flip tick, scheduled with a 0.01 interval. At TimeScale 1 each tick adds 0.015
                // to _easeDelay, so a full flip takes about 67 ticks; TimeScale 2 halves that.
                _reverseBlockSE = new JScheduledEventInst(0.01f, () =>
                {
                    float delta = 0.01f * DhScene_MainGame.TimeScale * 1.5f;
                    _easeDelay = Mathf.Min(1f, _easeDelay + delta);
                    Vector3 rot = Vector3.zero;
                    if (RunFront)
                    {
                        // The eased value drives Mathf.Lerp from 180 to 0; because Lerp clamps its
                        // parameter, rot.y reaches 0 only when the curve value reaches 1.
                        float iCurveValue = JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutExpo, _easeDelay, 1f, 0f);
                        rot.y = Mathf.Lerp(StartRotY, EndRotY, iCurveValue);
                        // Landing: snap to the exact end angle, clear progress and direction, stop
                        // ticking, then fire and drop the one-shot callback if this flip asked for
                        // it.
                        if (rot.y <= EndRotY)
                        {
                            _easeDelay = 0;
                            rot.y = EndRotY;
                            RunFront = false;
                            _reverseBlockSE.Stop();
                            if (_useCompleteReverseEvent)
                            {
                                OnCompleteReverse?.Invoke();
                                OnCompleteReverse = null;
                            }
                        }
                        else if (rot.y <= 90)
                        {
                            // Past the halfway point the front content becomes visible; checking
                            // FontRoot first makes the sound and activation happen once per flip
                            // rather than on every remaining tick.
                            if (FontRoot.activeSelf == false)
                            {
                                JSoundManager.Instance.PlayEffectSync(DhBase.ReverseBlockSoundFileName);
                                FontRoot.SetActive(true);
                            }
                            if (BackObj.gameObject.activeSelf)
                            {
                                BackObj.gameObject.SetActive(false);
                            }

                            // A fever or other color-type tint is kept instead of the plain front
                            // color.
                            if (_changeColor == false)
                            {
                                FrameImage.color = s_FrontColor;
                            }
                        }
                    }
                    else
                    {
                        // Backward flip: the same eased progress drives Lerp from 0 to 180,
                        // mirroring the forward case.
                        float iCurveValue = JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutExpo, _easeDelay, 1f, 0f);
                        rot.y = Mathf.Lerp(EndRotY, StartRotY, iCurveValue);
                        // Landing at 180: RunFront is already false on this path, so only progress
                        // is reset before stopping and firing the callback.
                        if (StartRotY <= rot.y)
                        {
                            _easeDelay = 0;
                            rot.y = StartRotY;
                            _reverseBlockSE.Stop();
                            if (_useCompleteReverseEvent)
                            {
                                OnCompleteReverse?.Invoke();
                                OnCompleteReverse = null;
                            }
                        }
                        else if (90 <= rot.y)
                        {
                            // Once the angle reaches 90 the glyphs are hidden and the back object
                            // shown, again once per flip thanks to the activeSelf checks.
                            if (FontRoot.activeSelf)
                            {
                                JSoundManager.Instance.PlayEffectSync(DhBase.ReverseBlockSoundFileName);
                                FontRoot.SetActive(false);
                            }
                            if (false == BackObj.gameObject.activeSelf)
                            {
                                BackObj.gameObject.SetActive(true);
                            }

                            if (_changeColor == false)
                            {
                                FrameImage.color = s_BackColor;
                            }
                        }
                    }
                    // Rotation is rebuilt from zero each tick, so only Y is ever non-zero and any
                    // other rotation on the transform is overwritten.
                    transform.rotation = Quaternion.Euler(rot);
                });
            }

            if (null == _hintBlockSE)
            {
                // Hint pulse tick, interval 0.015. The pulse stops itself and hides the indicator
                // when the block shows its back or a flip is running.
                _hintBlockSE = new JScheduledEventInst(0.015f, () =>
                {
                    if (null == HintIndicatorImage || IsBack || _reverseBlockSE.IsPlay)
                    {
                        HintIndicatorImage.gameObject.SetActive(false);
                        _hintBlockSE.Stop();
                    }
                    else
                    {
                        Color newColor = HintIndicatorImage.color;
                        // Phase grows 0.03 per tick at TimeScale 1; alpha is the absolute cosine
                        // clamped to [0.1, 1], which repeats every pi radians, about 105 ticks.
                        // Example: phase 1.5 gives about 0.07, which is lifted to 0.1.
                        _radian += 0.015f * DhScene_MainGame.TimeScale * 2f;
                        newColor.a = Mathf.Min(Mathf.Max(Mathf.Abs(Mathf.Cos(_radian)), MinHintAlpha), 1f);
                        HintIndicatorImage.color = newColor;
                    }
                });
            }

            if (null == _trapBlockSE)
            {
                // Trap overlay tick: keeps both trap images at TrapBlockAlpha; the frame image
                // receives the back image's RGB along with that alpha.
                _trapBlockSE = new JScheduledEventInst(0.015f, () =>
                {
                    Color newColor = TrapBackImage.color;
                    newColor.a = TrapBlockAlpha;
                    TrapBackImage.color = newColor;
                    TrapFrameImage.color = newColor;
                });
            }

        }
        /// <summary>
        /// Kills DOTween tweens on the transform and frame and stops the scheduled events, so no
        /// shake, tint or tick is left targeting this destroyed block.
        /// </summary>
        public void OnDestroy()
        {
            transform.DOKill();
            if (null != FrameImage)
            {
                FrameImage.DOKill();
            }
            _trapBlockSE?.Stop();
            _reverseBlockSE?.Stop();
            _hintBlockSE?.Stop();
        }
        /// <summary>
        /// Setup for a block whose FontRoot is still empty: unlike ChangeBlockData it removes no
        /// existing glyphs and leaves IsAnswer as it is. Null data is logged and leaves the block
        /// unchanged.
        /// </summary>
        public void Initialize(DhBlockData blockData)
        {
            if (null == blockData)
            {
                Debug.LogError("BlockData is null!");
                return;
            }
            _blockData = blockData;
            _easeDelay = 0f;

            // Must come after _blockData is set, because makeFontImage reads it.
            this.makeFontImage();
            Selection.SetActive(false);
            _trapBlockSE.Stop();
            TrapFrameImage.gameObject.SetActive(false);
            TrapBackImage.gameObject.SetActive(false);
            // The ice tint is reset to white; whether the ice image is shown is left to
            // StartBlock.
            IceImage.color = Color.white;
        }
        /// <summary>
        /// Reuses a block for new data: clears the answered flag, replaces every glyph and turns
        /// off selection and the trap overlay, without touching the face currently shown.
        /// </summary>
        public void ChangeBlockData(DhBlockData blockData)
        {
            if (null == blockData)
            {
                Debug.LogError("BlockData is null!");
                return;
            }
            _blockData = blockData;
            IsAnswer = false;
            // Old glyphs are moved under WaitDestroy before Destroy because Destroy only takes
            // effect at the end of the frame; without the move, FontRoot's childCount would still
            // include them and makeFontImage would size and centre old and new glyphs together.
            // Going from the last index keeps indices valid as children leave.
            for (int i = FontRoot.transform.childCount - 1; 0 <= i; i--)
            {
                var child = FontRoot.transform.GetChild(i);
                child.SetParent(WaitDestroy, false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
            this.makeFontImage();
            Selection.SetActive(false);
            _trapBlockSE?.Stop();
            TrapFrameImage.gameObject.SetActive(false);
            TrapBackImage.gameObject.SetActive(false);
            IceImage.color = Color.white;
        }

        /// <summary>
        /// Digits come from NumberFonts[i % 10] while dividing by 10, so each number is emitted
        /// least significant digit first and a value of 0 emits nothing; the layout then places the
        /// last child furthest left, which restores reading order. Example: 47 yields children 7
        /// then 4, and 4 ends up on the left.
        /// </summary>
        private void makeFontImage()
        {
            // Cell size shared through the grid layout; it caps how wide a row of glyphs may get.
            Vector2 cellSize = AutoResizeGridLayoutGroup.s_CellSize;
            switch (_blockData.QuestionType)
            {
                // A Comma separator shows only IntValue1.Item1; any other separator emits Item2,
                // the separator glyph, then Item1, which after layout reads Item1, separator,
                // Item2 from left to right.
                case eQuestionType.Int:
                    {
                        // 폰트 생성.
                        if (eSeparatorType.Comma == _blockData.SeparatorType)
                        {
                            for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                            {
                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                    , FontRoot.transform);
                            }
                        }
                        else
                        {
                            for (int i = _blockData.IntValue1.Item2; 0 < i; i /= 10)
                            {
                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                    , FontRoot.transform);
                            }
                            // The separator glyph is NumberFonts entry (int)SeparatorType + 9.
                            UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[(int)_blockData.SeparatorType + 9]
                                    , FontRoot.transform);
                            for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                            {
                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                    , FontRoot.transform);
                            }
                        }

                        // 폰트 배치.
                        int childCount = FontRoot.transform.childCount;
                        // A single glyph keeps its prefab position and size; layout only runs for
                        // two or more.
                        if (1 < childCount)
                        {
                            int size = Width;
                            // Shrinks glyphs when the row would not fit. Example: cell width 100
                            // and size 24 give 100 / 24 - 1 = 3; with 5 glyphs that is below 5, so
                            // size becomes min(100 / 5, 24) = 20.
                            if ((int)cellSize.x / size - 1 < childCount)
                            {
                                size = Mathf.Min((int)cellSize.x / childCount, Width);
                            }
                            int width = size - Spacing;
                            float x = 0f;
                            // Offset of the leftmost glyph. Example at size 24, stride 21: three
                            // glyphs give x = 21, so they move by -21, 0 and +21; two glyphs give
                            // x = 12, so they move by -12 and +9.
                            if (childCount % 2 == 0)
                            {
                                x = (childCount / 2 - 1) * width + (size) * 0.5f;
                            }
                            else
                            {
                                x = (childCount / 2) * (width);
                            }
                            // Walks from the last child, the most significant digit, to the first,
                            // subtracting the stride from x each step so every next glyph lands
                            // further right.
                            for (int i = childCount - 1; 0 <= i; i--)
                            {
                                var rect = FontRoot.transform.GetChild(i).GetComponent<RectTransform>();
                                rect.anchoredPosition -= new Vector2(x, 0f);

                                x -= size - Spacing;
                                rect.sizeDelta = new Vector2(size, size);
                            }
                        }
                    }
                    break;
                // A Comma separator shows one value, a plain Item1 or a whole part beside a
                // stacked fraction; other separators build a comparison of a left value, the
                // separator and a right value, each possibly with a whole part and a fraction.
                case eQuestionType.Vf:
                    {
                        // 폰트 생성.

                        // 정수형.
                        if (eSeparatorType.Comma == _blockData.SeparatorType)
                        {
                            // When IntValue1.Item2 is 1 only Item1 is drawn, laid out exactly like
                            // the Int row; otherwise Value1 is drawn beside Item1 stacked over
                            // Item2.
                            if (1 == _blockData.IntValue1.Item2)
                            {
                                // 앞숫자 정수
                                for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                {
                                    UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                        , FontRoot.transform);
                                }

                                // 폰트 배치.
                                int childCount = FontRoot.transform.childCount;
                                if (1 < childCount)
                                {
                                    int size = Width;
                                    if ((int)cellSize.x / size - 1 < childCount)
                                    {
                                        size = Mathf.Min((int)cellSize.x / childCount, Width);
                                    }
                                    int width = size - Spacing;
                                    float x = 0f;
                                    if (childCount % 2 == 0)
                                    {
                                        x = (childCount / 2 - 1) * width + (size) * 0.5f;
                                    }
                                    else
                                    {
                                        x = (childCount / 2) * (width);
                                    }
                                    for (int i = childCount - 1; 0 <= i; i--)
                                    {
                                        var rect = FontRoot.transform.GetChild(i).GetComponent<RectTransform>();
                                        rect.anchoredPosition -= new Vector2(x, 0f);

                                        x -= size - Spacing;
                                        rect.sizeDelta = new Vector2(size, size);
                                    }
                                }
                            }
                            else
                            {
                                // 짜개준 숫자 정수.
                                int size = Width;
                                int sizeY = Height;
                                // Half a glyph, used to centre multi-digit rows on the middle of
                                // the fraction column.
                                float width = size * 0.5f;
                                List<RectTransform> unsignedLeftRects = new List<RectTransform>();

                                List<RectTransform> unsignedRightRects;

                                // Value1 digits form the part left of the fraction; they are
                                // positioned last, once the fraction rows are done.
                                for (int i = _blockData.Value1; 0 < i; i /= 10)
                                {
                                    GameObject text = UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                        , FontRoot.transform);

                                    unsignedLeftRects.Add(text.GetComponent<RectTransform>());
                                }

                                unsignedRightRects = new List<RectTransform>();
                                for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    // Item1 digits sit one glyph height above centre, forming the
                                    // top row.
                                    rectTransform.anchoredPosition = rectTransform.anchoredPosition + new Vector2(0, size);

                                    unsignedRightRects.Add(rectTransform);
                                }
                                // 우측수 배치.
                                if (1 < unsignedRightRects.Count)
                                {
                                    // Centres the top row. Example at size 24: two digits give x =
                                    // 12 - 1.5 = 10.5, so the glyphs move by -10.5 and +10.5.
                                    float x = width * (unsignedRightRects.Count - 1) - (Spacing * 0.5f);
                                    for (int i = unsignedRightRects.Count - 1; 0 <= i; i--)
                                    {
                                        unsignedRightRects[i].anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }

                                // 분수 선
                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[11]
                                    , FontRoot.transform).transform.localScale = new Vector3(2, 1.3f, 1.3f);

                                // The list is reused for the bottom row, Item2, placed one glyph
                                // height below centre.
                                unsignedRightRects.Clear();
                                for (int i = _blockData.IntValue1.Item2; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    rectTransform.anchoredPosition = rectTransform.anchoredPosition - new Vector2(0, size);

                                    unsignedRightRects.Add(rectTransform);
                                }
                                // 좌측수 배치.
                                if (1 < unsignedRightRects.Count)
                                {
                                    float x = width * (unsignedRightRects.Count - 1) - (Spacing * 0.5f);
                                    for (int i = unsignedRightRects.Count - 1; 0 <= i; i--)
                                    {
                                        unsignedRightRects[i].anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }
                                // 전체 위치 조정
                                float totalX = size + width + width * (unsignedLeftRects.Count - 1) - (Spacing * 0.5f);
                                // Pushes the Value1 digits left of the fraction, starting from
                                // size + half + half * (n - 1) - 1.5. Example: one digit goes 24 +
                                // 12 - 1.5 = 34.5 units left; with two digits the tens go 46.5 and
                                // the ones 25.5 left.
                                for (int i = unsignedLeftRects.Count - 1; 0 <= i; i--)
                                {
                                    unsignedLeftRects[i].anchoredPosition -= new Vector2(totalX, 0f);
                                    totalX -= size - Spacing;
                                }

                            }
                        }
                        else
                        {
                            // 비교식.
                            int size = Width - 4;
                            // Comparison glyphs are 4 units smaller in both directions, 20 by 20
                            // at the default 24.
                            int sizeY = Height - 4;
                            float halfSize = size * 0.5f;
                            // Each group is one column that the final pass shifts as a unit: a
                            // whole part, a stacked fraction with its line, the separator and so
                            // on. A group stays empty when its number emits no digits, such as a
                            // whole part of 0.
                            List<List<RectTransform>> groups = new List<List<RectTransform>>();
                            // Half-widths of the left and right values, halved to 5 below when
                            // that side is drawn as a plain number; they widen the starting offset
                            // and the gaps beside the separator.
                            float leftHalf = size * 0.5f;
                            float rightHalf = size * 0.5f;

                            // 좌측 값
                            if (1 == _blockData.IntValue1.Item2)
                            {
                                leftHalf *= 0.5f;
                                groups.Add(new List<RectTransform>());
                                for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                {
                                    GameObject text = UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                        , FontRoot.transform);
                                    groups[groups.Count - 1].Add(text.GetComponent<RectTransform>());
                                }

                                // Only the left digits exist at this point, so childCount equals
                                // their number and the row is centred on its own before the group
                                // shift.
                                int childCount = FontRoot.transform.childCount;
                                if (1 < childCount)
                                {
                                    float x = halfSize * (childCount - 1) - (Spacing * 0.5f);
                                    for (int i = childCount - 1; 0 <= i; i--)
                                    {
                                        FontRoot.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }
                            }
                            else
                            {
                                groups.Add(new List<RectTransform>());
                                List<RectTransform> wholeRects = new List<RectTransform>();
                                // Otherwise the Value1 digits form one group and the fraction's
                                // top row, line and bottom row form the next.
                                for (int i = _blockData.Value1; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    wholeRects.Add(rectTransform);
                                    groups[groups.Count - 1].Add(rectTransform);
                                }

                                groups.Add(new List<RectTransform>());
                                List<RectTransform> fractionRects = new List<RectTransform>();
                                for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    // The top row sits sizeY above centre and the bottom row sizeY
                                    // below, with the line between them.
                                    rectTransform.anchoredPosition += new Vector2(0, sizeY);
                                    fractionRects.Add(rectTransform);
                                    groups[groups.Count - 1].Add(rectTransform);
                                }
                                if (1 < fractionRects.Count)
                                {
                                    float x = halfSize * (fractionRects.Count - 1) - (Spacing * 0.5f);
                                    for (int i = fractionRects.Count - 1; 0 <= i; i--)
                                    {
                                        fractionRects[i].anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }

                                // 분수 선
                                GameObject line = UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[11]
                                    , FontRoot.transform);
                                line.transform.localScale = new Vector3(2, 1.3f, 1.3f);
                                groups[groups.Count - 1].Add(line.GetComponent<RectTransform>());

                                fractionRects.Clear();
                                for (int i = _blockData.IntValue1.Item2; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    rectTransform.anchoredPosition -= new Vector2(0, sizeY);
                                    fractionRects.Add(rectTransform);
                                    groups[groups.Count - 1].Add(rectTransform);
                                }
                                if (1 < fractionRects.Count)
                                {
                                    float x = halfSize * (fractionRects.Count - 1) - (Spacing * 0.5f);
                                    for (int i = fractionRects.Count - 1; 0 <= i; i--)
                                    {
                                        fractionRects[i].anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }

                                // Shifts the whole part left of its fraction column. Example at
                                // size 20: one digit gives 10 + 0 - 1.5 = 8.5 units left.
                                float totalX = halfSize + halfSize * (wholeRects.Count - 1) - (Spacing * 0.5f);
                                for (int i = wholeRects.Count - 1; 0 <= i; i--)
                                {
                                    wholeRects[i].anchoredPosition -= new Vector2(totalX, 0f);
                                    totalX -= size - Spacing;
                                }
                            }

                            // 구분자
                            groups.Add(new List<RectTransform>());
                            // Index of the separator group, used in the final pass to widen the
                            // gaps on both sides of it.
                            int separatorIndex = groups.Count - 1;
                            // Digit count of the right plain number or right whole part; the final
                            // pass moves the group after the separator further right by this
                            // count.
                            int rightWholeCount = 0;
                            GameObject separator = UnityEngine.GameObject.Instantiate(
                                DhRoot.Instance.ResourceSetting.NumberFonts[(int)_blockData.SeparatorType + 9]
                                , FontRoot.transform);
                            groups[separatorIndex].Add(separator.GetComponent<RectTransform>());

                            // 우측 값
                            if (1 == _blockData.IntValue2.Item2)
                            {
                                rightHalf *= 0.5f;
                                List<RectTransform> rightRects = new List<RectTransform>();
                                groups.Add(new List<RectTransform>());
                                for (int i = _blockData.IntValue2.Item1; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    groups[groups.Count - 1].Add(rectTransform);
                                    rightRects.Add(rectTransform);
                                }
                                // This centring also runs for one digit: x = -1.5, so a lone digit
                                // moves 1.5 units right.
                                float x = halfSize * (rightRects.Count - 1) - (Spacing * 0.5f);
                                for (int i = rightRects.Count - 1; 0 <= i; i--)
                                {
                                    rightRects[i].anchoredPosition -= new Vector2(x, 0f);
                                    x -= size - Spacing;
                                }
                                rightWholeCount = rightRects.Count;
                            }
                            else
                            {
                                groups.Add(new List<RectTransform>());
                                List<RectTransform> wholeRects = new List<RectTransform>();
                                // Otherwise the right value mirrors the left: Value2 digits, then
                                // a fraction group of Item1 above, the line and Item2 below.
                                for (int i = _blockData.Value2; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    wholeRects.Add(rectTransform);
                                    groups[groups.Count - 1].Add(rectTransform);
                                }

                                groups.Add(new List<RectTransform>());
                                List<RectTransform> fractionRects = new List<RectTransform>();
                                for (int i = _blockData.IntValue2.Item1; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    rectTransform.anchoredPosition += new Vector2(0, sizeY);
                                    fractionRects.Add(rectTransform);
                                    groups[groups.Count - 1].Add(rectTransform);
                                }
                                if (1 < fractionRects.Count)
                                {
                                    float x = halfSize * (fractionRects.Count - 1) - (Spacing * 0.5f);
                                    for (int i = fractionRects.Count - 1; 0 <= i; i--)
                                    {
                                        fractionRects[i].anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }

                                // 분수 선
                                GameObject line = UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[11]
                                    , FontRoot.transform);
                                line.transform.localScale = new Vector3(2, 1.3f, 1.3f);
                                groups[groups.Count - 1].Add(line.GetComponent<RectTransform>());

                                fractionRects.Clear();
                                for (int i = _blockData.IntValue2.Item2; 0 < i; i /= 10)
                                {
                                    RectTransform rectTransform = UnityEngine.GameObject.Instantiate(
                                                DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                                , FontRoot.transform).GetComponent<RectTransform>();
                                    rectTransform.anchoredPosition -= new Vector2(0, sizeY);
                                    fractionRects.Add(rectTransform);
                                    groups[groups.Count - 1].Add(rectTransform);
                                }
                                if (1 < fractionRects.Count)
                                {
                                    float x = halfSize * (fractionRects.Count - 1) - (Spacing * 0.5f);
                                    for (int i = fractionRects.Count - 1; 0 <= i; i--)
                                    {
                                        fractionRects[i].anchoredPosition -= new Vector2(x, 0f);
                                        x -= size - Spacing;
                                    }
                                }

                                rightWholeCount = wholeRects.Count;
                                float totalX = halfSize + halfSize * (wholeRects.Count - 1) - (Spacing * 0.5f);
                                for (int i = wholeRects.Count - 1; 0 <= i; i--)
                                {
                                    wholeRects[i].anchoredPosition -= new Vector2(totalX, 0f);
                                    totalX -= size - Spacing;
                                }
                            }

                            // 전체 배치.
                            int groupCount = 0;
                            // Counts only groups that received glyphs, so empty groups take no
                            // slot in the centring.
                            for (int i = 0; i < groups.Count; i++)
                            {
                                if (0 < groups[i].Count)
                                {
                                    groupCount++;
                                }
                            }
                            int width = size - Spacing;
                            float posX = 0f;
                            if (groupCount % 2 == 0)
                            {
                                // Offset of the first group, widened by the average of the two
                                // half-widths. Example with a one-digit plain number on each side:
                                // three groups, odd, so posX = 17 + (5 + 5) * 0.5 = 22.
                                posX = (groupCount / 2 - 1) * width + size * 0.5f + (leftHalf + rightHalf) * 0.5f;
                            }
                            else
                            {
                                posX = (groupCount / 2) * width + (leftHalf + rightHalf) * 0.5f;
                            }
                            // Moves each group left by posX and steps 17 units right per filled
                            // group. Continuing the example: the left digit moves by -22, the
                            // separator gets 5 - leftHalf 5 = 0, and the right digit gets -17 - 1
                            // * 7 = -24, so it sits 24 units right.
                            for (int i = 0; i < groups.Count; i++)
                            {
                                if (groups[i].Count == 0)
                                {
                                    // An empty group right after the separator still takes
                                    // rightHalf off posX, so the following group keeps its gap.
                                    if (i - 1 == separatorIndex)
                                    {
                                        posX -= rightHalf;
                                    }
                                }
                                else
                                {
                                    if (i == separatorIndex)
                                    {
                                        posX -= leftHalf;
                                    }
                                    if (i - 1 == separatorIndex)
                                    {
                                        // Extra right shift of 7 units per right whole digit at
                                        // size 20.
                                        posX -= rightWholeCount * (size * 0.5f - Spacing);
                                    }
                                    for (int j = 0; j < groups[i].Count; j++)
                                    {
                                        groups[i][j].anchoredPosition -= new Vector2(posX, 0f);
                                        // Every glyph in a group gets the same shift and size, so
                                        // offsets set earlier inside the group are kept relative
                                        // to each other.
                                        groups[i][j].sizeDelta = new Vector2(size, sizeY);
                                    }
                                    posX -= size - Spacing;
                                }
                            }
                        }
                    }
                    break;
                // With a Comma separator the laid-out row reads Item1, NumberFonts entry 14, then
                // the characters of RightWord; other separators emit the right value, the
                // separator and the left value, in that order, so the left value ends up leftmost.
                case eQuestionType.Df:
                    {
                        // 폰트 생성.
                        if (eSeparatorType.Comma == _blockData.SeparatorType)
                        {
                            // RightWord is walked from its last character, each parsed with ToInt
                            // as a font index, so after the reversing layout its characters read
                            // in their own order.
                            for (int j = _blockData.RightWord.Length - 1; 0 <= j; j--)
                            {
                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[_blockData.RightWord[j].ToString().ToInt()]
                                    , FontRoot.transform);
                            }
                            UnityEngine.GameObject.Instantiate(
                                DhRoot.Instance.ResourceSetting.NumberFonts[14], FontRoot.transform);

                            // A zero Item1 would emit nothing from the digit loop, so a single 0
                            // glyph is added explicitly.
                            if (0 == _blockData.IntValue1.Item1)
                            {
                                UnityEngine.GameObject.Instantiate(
                                DhRoot.Instance.ResourceSetting.NumberFonts[0], FontRoot.transform);
                            }
                            else
                            {
                                for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                {
                                    UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                        , FontRoot.transform);
                                }
                            }
                        }
                        else
                        {
                            // 우측 값
                            if (0 == _blockData.IntValue2.Item2) // 우측이 정수
                            {
                                // The right value is drawn as the plain IntValue2.Item1 when
                                // IntValue2.Item2 is 0; a 0 value emits no glyph on this path.
                                for (int i = _blockData.IntValue2.Item1; 0 < i; i /= 10)
                                {
                                    UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                        , FontRoot.transform);
                                }
                            }
                            else
                            {
                                // Otherwise the second out value of IsFraction is drawn before
                                // entry 14 and the Item1 digits; when IsFraction returns false
                                // only entry 14 and Item1 are drawn.
                                if (DhUtil.IsFraction(out _, out string right, _blockData.RightWord, '.'))
                                {
                                    for (int j = right.Length - 1; 0 <= j; j--)
                                    {
                                        UnityEngine.GameObject.Instantiate(
                                            DhRoot.Instance.ResourceSetting.NumberFonts[right[j].ToString().ToInt()]
                                            , FontRoot.transform);
                                    }
                                }
                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[14], FontRoot.transform);

                                if (0 == _blockData.IntValue2.Item1) // 우측분수의 분자가 0이라면.
                                {
                                    UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[0], FontRoot.transform);
                                }
                                else
                                {
                                    for (int i = _blockData.IntValue2.Item1; 0 < i; i /= 10)
                                    {
                                        UnityEngine.GameObject.Instantiate(
                                            DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                            , FontRoot.transform);
                                    }
                                }
                            }

                            UnityEngine.GameObject.Instantiate(
                                DhRoot.Instance.ResourceSetting.NumberFonts[(int)_blockData.SeparatorType + 9]
                                , FontRoot.transform);

                            // 좌측 값
                            if (0 == _blockData.IntValue1.Item2) // 좌측이 정수
                            {
                                for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                {
                                    UnityEngine.GameObject.Instantiate(
                                        DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                        , FontRoot.transform);
                                }
                            }
                            else
                            {
                                // The left value follows the same rules with LeftWord and
                                // IntValue1.
                                if (DhUtil.IsFraction(out _, out string left, _blockData.LeftWord, '.'))
                                {
                                    for (int j = left.Length - 1; 0 <= j; j--)
                                    {
                                        UnityEngine.GameObject.Instantiate(
                                            DhRoot.Instance.ResourceSetting.NumberFonts[left[j].ToString().ToInt()]
                                            , FontRoot.transform);
                                    }
                                }

                                UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[14], FontRoot.transform);

                                if (0 == _blockData.IntValue1.Item1)
                                {
                                    UnityEngine.GameObject.Instantiate(
                                    DhRoot.Instance.ResourceSetting.NumberFonts[0], FontRoot.transform);
                                }
                                else
                                {
                                    for (int i = _blockData.IntValue1.Item1; 0 < i; i /= 10)
                                    {
                                        UnityEngine.GameObject.Instantiate(
                                            DhRoot.Instance.ResourceSetting.NumberFonts[i % 10]
                                            , FontRoot.transform);
                                    }
                                }
                            }
                        }

                        // 폰트 배치.
                        int childCount = FontRoot.transform.childCount;
                        // Same centring as the Int row. Example: Item1 3 with RightWord 25 gives
                        // four glyphs; if size stays 24, x = 21 + 12 = 33 and the glyphs move by
                        // -33, -12, +9 and +30.
                        if (1 < childCount)
                        {
                            int size = Width;
                            if ((int)cellSize.x / size - 1 < childCount)
                            {
                                size = Mathf.Min((int)cellSize.x / childCount, Width);
                            }
                            int width = size - Spacing;
                            float x = 0f;
                            if (childCount % 2 == 0)
                            {
                                x = (childCount / 2 - 1) * width + (size) * 0.5f;
                            }
                            else
                            {
                                x = (childCount / 2) * (width);
                            }
                            for (int i = childCount - 1; 0 <= i; i--)
                            {
                                var rect = FontRoot.transform.GetChild(i).GetComponent<RectTransform>();
                                rect.anchoredPosition -= new Vector2(x, 0f);

                                x -= size - Spacing;
                                rect.sizeDelta = new Vector2(size, size);
                            }
                        }
                    }
                    break;
                // Pf and any other type leave FontRoot empty.
                case eQuestionType.Pf:
                default:
                    break;
            }
        }

        public void ResetSelection()
        {
            Selection.SetActive(false);
        }
        /// <summary>
        /// Scale, rotation and alpha are reset and the phase zeroed, so each showing starts at full
        /// opacity; the pulse tick may hide the image again if the block shows its back or is
        /// mid-flip.
        /// </summary>
        public void ShowHint(bool show)
        {
            if (null == HintIndicatorImage)
            {
                return;
            }
            HintIndicatorImage.transform.localScale = Vector3.one;
            HintIndicatorImage.transform.rotation = Quaternion.identity;
            Color col = HintIndicatorImage.color;
            col.a = 1f;
            HintIndicatorImage.color = col;
            HintIndicatorImage.gameObject.SetActive(show);
            _radian = 0f;
            if (show)
            {
                _hintBlockSE.Repeat();
            }
            else
            {
                _hintBlockSE.Stop();
            }
        }
        /// <summary>
        /// Starts a flip toward the front or back; answer true suppresses OnCompleteReverse for
        /// this flip. A flip already playing is not restarted: the new direction applies on the
        /// next tick with _easeDelay carried over, so the angle moves to the other curve at the
        /// same progress.
        /// </summary>
        public void ReverseBlock(bool answer, bool showFront)
        {
            if (null == Selection)
            {
                return;
            }
            _useCompleteReverseEvent = !answer;
            RunFront = showFront;
            Selection.SetActive(false);
            if (_reverseBlockSE.IsPlay == false)
            {
                _reverseBlockSE.Repeat();
            }
        }
        /// <summary>
        /// DOTween position shake with randomness 90, no snapping and fade-out; OnDestroy kills it
        /// through transform.DOKill.
        /// </summary>
        public void Shake(float duration = 0.2f, float strength = 15f, int vibrato = 30)
        {
            transform.DOShakePosition(duration, strength, vibrato, 90, false, true);
        }
        /// <summary>
        /// Default is -1, so Fever1 and Fever2 are 0 and 1; Max matches no case in
        /// SetBlockColorType, which then only kills tweens and sets _changeColor.
        /// </summary>
        public enum eBlockColorType
        {
            Default = -1,
            Fever1,
            Fever2,
            Max
        }
        /// <summary>
        /// Tweens the frame tint over 0.3. Earlier frame tweens are killed first so two tints never
        /// run together; after a fever color _changeColor stays true, keeping the flip from
        /// overwriting it, until a Default tween completes. Default picks the back or front color
        /// from the face currently up.
        /// </summary>
        public void SetBlockColorType(eBlockColorType colorType)
        {
            FrameImage.DOKill();
            _changeColor = true;
            switch (colorType)
            {
                case eBlockColorType.Default:
                    FrameImage.DOColor((IsBack) ? s_BackColor : s_FrontColor, 0.3f).onComplete = () => { _changeColor = false; };
                    break;
                case eBlockColorType.Fever1:
                    FrameImage.DOColor(s_FeverColor1, 0.3f);
                    break;
                case eBlockColorType.Fever2:
                    FrameImage.DOColor(s_FeverColor2, 0.3f);
                    break;
            }
        }
        /// <summary>
        /// Trap shows and animates the trap images unless the block is already answered; Ice shows
        /// the ice image; other types change nothing.
        /// </summary>
        public void StartBlock()
        {
            switch (BlockData.BlockType)
            {
                case eBlockType.Trap:
                    {
                        TrapFrameImage.gameObject.SetActive(!IsAnswer);
                        TrapBackImage.gameObject.SetActive(!IsAnswer);
                        if (!IsAnswer)
                        {
                            _trapBlockSE.Repeat();
                        }
                        else
                        {
                            _trapBlockSE.Stop();
                        }
                    }
                    break;
                case eBlockType.Ice:
                    IceImage.gameObject.SetActive(true);
                    break;
            }
        }
        /// <summary>
        /// Set by Answer and cleared by ChangeBlockData; StartBlock reads it to skip the trap
        /// overlay.
        /// </summary>
        public bool IsAnswer { get; set; }
        /// <summary>
        /// Marks the block answered, flips it to its back with no completion callback, clears hint
        /// and trap visuals, and spawns the click effect at the block's x and y with z fixed at 5.
        /// </summary>
        public void Answer()
        {
            IsAnswer = true;
            this.ReverseBlock(true, false);
            _hintBlockSE.Stop();
            HintIndicatorImage.gameObject.SetActive(false);
            _trapBlockSE.Stop();
            TrapFrameImage.gameObject.SetActive(false);
            TrapBackImage.gameObject.SetActive(false);
            var blockPos = transform.position;
            DhEffectManager.Instance.Add<DhEffectBase>(DhEffectManager.Instance.Prefabs.Click)
                .transform.position = new Vector3(blockPos.x, blockPos.y, 5f);
        }

        /// <summary>
        /// Toggles selection and asks the scene to re-check the answer after every toggle, on or
        /// off. Clicks are dropped while s_canClick is false and always on ice blocks.
        /// </summary>
        public void OnClick_Item()
        {
            if (s_canClick == false)
            {
                return;
            }
            if (BlockData.BlockType == eBlockType.Ice)
            {
                return;
            }

            bool isSelectionOn = !Selection.activeSelf;
            this.Selection.SetActive(isSelectionOn);
            Scene_MainGame.CheckQuizAnswer();
        }
    }
}
