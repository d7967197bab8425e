/*
 * Drives an XDPaint drawing panel that slides with DOTween: toggles pick brush or eraser, a slider
 * sets brush size, and an up/down toggle lowers or raises the panel. Awake wires the listeners
 * before OnEnable raises the panel, and OnDisable stops the slide and wipes the canvas. A guide
 * object appears only after a raise finishes while the lobby tutorial popup is active, and tool
 * changes or a clear hide it.
 */
namespace Zensator.DinoHatchery
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using XDPaint.Controllers;
    using XDPaint.Core;
    using XDPaint.Tools;

    public class DhPaint : MonoBehaviour
    {
        /// <summary>
        /// Inspector group for the brush toggle, the size slider and the preview object whose scale
        /// follows the size.
        /// </summary>
        [Serializable]
        public class NBrushSetting
        {
            public Toggle Toggle;
            public Slider Slider;
            public Transform PreviewTransform;
        }
        public NBrushSetting BrushSetting = new NBrushSetting();
        public Toggle EraseToggle;
        public Toggle UpOrDownToggle;
        public XDPaint.PaintManager PaintManager;
        public GameObject PaintGuide;
        private RectTransform _rectTransform;

        public void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            BrushSetting.Toggle.onValueChanged.AddListener(OnClick_Brush);
            BrushSetting.Slider.onValueChanged.AddListener(OnClick_BrushSlider);
            EraseToggle.onValueChanged.AddListener(OnClick_Erase);
            UpOrDownToggle.onValueChanged.AddListener(OnClick_UpOrDown);

            BrushSetting.Toggle.isOn = true;
            // The assignment fires the slider listener only if the value actually changes, so the
            // explicit call applies 0.15 to brush size and preview either way.
            OnClick_BrushSlider(BrushSetting.Slider.value = 0.15f);
        }

        public void OnEnable()
        {
            // Starts 960 units down so the raise to 0 that follows plays every time the panel is
            // enabled.
            _rectTransform.anchoredPosition = new Vector2(0, -960);
            OnClick_UpOrDown(UpOrDownToggle.isOn = false);

            PaintGuide.SetActive(UpOrDownToggle.isOn);
        }

        public void OnDisable()
        {
            // Passing true completes the running slide, which also runs its completion callback,
            // before the canvas is wiped.
            _rectTransform.DOKill(true);
            cleanUp();
        }

        private void cleanUp()
        {
            PaintManager.PaintObject.TextureKeeper.Reset();
            PaintManager.PaintObject.ClearTexture();
            PaintManager.Render();
        }

        public void OnClick_CleanUp()
        {
            cleanUp();
            PaintGuide.SetActive(false);
        }

        public void OnClick_UpOrDown(bool isOn)
        {
            // Stops any running slide so two tweens never drive the position at once.
            _rectTransform.DOKill();
            // On lowers the panel to -890 and hides the guide; off raises it to 0 and checks the
            // tutorial once the raise is done.
            if (isOn)
            {
                PaintGuide.SetActive(false);
                _rectTransform.DOAnchorPosY(-890f, 1f).SetEase(Ease.OutBack);
            }
            else
            {
                var tweener = _rectTransform.DOAnchorPosY(0f, 1f).SetEase(Ease.OutBack);
                tweener.onComplete += showGuideInTutorial;
            }
        }

        private void showGuideInTutorial()
        {
            if(null != DhScene_Lobby.Instance.Setting.Popup_Tutorial 
                && DhScene_Lobby.Instance.Setting.Popup_Tutorial.activeSelf)
            {
                PaintGuide.SetActive(true);
            }
        }

        public void OnClick_GuildClose(bool active)
        {
            PaintGuide.SetActive(active);
        }

        /// <summary>
        /// Brush size and preview scale share the same value, e.g. 0.15 shrinks the preview to 15%
        /// of its size.
        /// </summary>
        public void OnClick_BrushSlider(float value)
        {
            Singleton<PaintController>.Instance.Brush.Size = value;
            BrushSetting.PreviewTransform.localScale = Vector3.one * value;
        }

        /// <summary>
        /// An off state leaves the tool alone; the shared PaintController gets the brush when
        /// UseSharedSettings is set, otherwise this PaintManager does. The guide hides either way.
        /// </summary>
        public void OnClick_Brush(bool isOn)
        {
            if (isOn)
            {
                if (Singleton<PaintController>.Instance.UseSharedSettings)
                {
                    Singleton<PaintController>.Instance.Tool = PaintTool.Brush;
                }
                else
                {
                    PaintManager.Tool = PaintTool.Brush;
                }
            }
        
            PaintGuide.SetActive(false);
        }
    
        /// <summary>
        /// Routes the eraser the same way OnClick_Brush routes the brush.
        /// </summary>
        public void OnClick_Erase(bool isOn)
        {
            if (isOn)
            {
                if (Singleton<PaintController>.Instance.UseSharedSettings)
                {
                    Singleton<PaintController>.Instance.Tool = PaintTool.Erase;
                }
                else
                {
                    PaintManager.Tool = PaintTool.Erase;
                }
            }
        
            PaintGuide.SetActive(false);
        }
    }
}
