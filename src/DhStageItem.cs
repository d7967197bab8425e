/*
 * Handles one in-game item button. Each main game start refills its count, and each accepted press
 * spends one item, starts its effect and a cooldown, and installs a per-frame delegate. The
 * delegate counts down cooldown and duration by the game's delta time and fills the cooldown
 * image. It ends the effect when the duration runs out and removes itself at cooldown end. The
 * static UseItemCount totals presses across item buttons and is reset on game start.
 */
namespace Zensator.DinoHatchery
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Scripting;

    [Preserve]
    public class DhStageItem : DhBaseObject
    {
        /// <summary>
        /// Indexes passed to OnSelectItem; Max is the count of item types and is rejected as an
        /// index.
        /// </summary>
        public enum eItemType
        {
            BonusScore,
            StopTimer,
            Hint,
            Max,
        }
        public int BaseItemCount;
        private int _itemCount;
        public int CurrentItemCount { get { return _itemCount; } set { _itemCount = value; } }
        public float CoolTime;
        private float _coolTime;
        public float Duration;
        private float _duration;
        private Action _updater;
        
        public static int UseItemCount { get; set; } = 0;
        public Text ItemCountText;
        public Image ItemDurationImage;
        public GameObject EffectRoot;

        public void Awake()
        {
            // Registers for later game starts and also resets now, so the button is ready even if
            // it is created after the start event.
            JEventHandler.RegisterEvent(DhScene_MainGame.OnMainGameStart, OnMainGameStart);
            OnMainGameStart();
        }

        public void OnDestroy()
        {
            JEventHandler.UnregisterEvent(DhScene_MainGame.OnMainGameStart);
            EffectRoot?.SetActive(false);
        }

        public void Update()
        {
            _updater?.Invoke();
        }

        public void OnMainGameStart()
        {
            EffectRoot?.SetActive(false);
            // A negative inspector count is clamped to 0.
            _itemCount    = Mathf.Max(0, BaseItemCount);
            _coolTime     = 0f;
            _duration     = 0f;
            _updater      = null;

            if(null != ItemCountText)
            {
                ItemCountText.text = _itemCount.ToString();
            }

            if(null != ItemDurationImage)
            {
                // With _coolTime at 0, this empties the cooldown fill.
                ItemDurationImage.fillAmount = Mathf.Max(0f, _coolTime / CoolTime);
            }

            UseItemCount  = 0;
        }

        public void OnSelectItem(int index)
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ItemClickSoundFileName, 0.9f);
            
            // Presses are ignored while quiz blocks cannot be clicked, though the sound above
            // still plays.
            if (!DhStageQuizBlock.s_canClick)
            {
                return;
            }

            if(index < 0 || (int)eItemType.Max <= index)
            {
                return;
            }

            if(0f < _coolTime)
            {
                return;
            }

            // The post-decrement compares the old count: 2 passes and leaves 1, while 0 fails,
            // drops to -1 and is set back to 0.
            if(_itemCount-- <= 0)
            {
                _itemCount = 0;
                return;
            }

            // Duration bounds the effect and CoolTime bounds the next allowed press; each delegate
            // below counts both down.
            _duration = Duration;
            _coolTime = CoolTime;
            if(null != ItemCountText)
            {
                ItemCountText.text = _itemCount.ToString();
            }
            UseItemCount++;

            if(null != EffectRoot)
            {
                EffectRoot.SetActive(true);
            }

            switch((eItemType)index)
            {
                case eItemType.BonusScore:
                    DhRoot.Instance.Manager.Scene_MainGame.State.ScoreBonusRate = 2f;
                    _updater = delegate ()
                    {
                        _coolTime -= DhScene_MainGame.DeltaTime;
                        _duration -= DhScene_MainGame.DeltaTime;

                        if(null != ItemDurationImage)
                        {
                            ItemDurationImage.fillAmount = Mathf.Max(0f, _coolTime / CoolTime);
                        }

                        // Score gain is doubled until the duration ends. The check on the rate
                        // being above 1 restores it only once, and only if nothing has already
                        // reset it.
                        if(_duration <= 0f && DhRoot.Instance.Manager.Scene_MainGame.State.ScoreBonusRate > 1f)
                        {
                            DhRoot.Instance.Manager.Scene_MainGame.State.ScoreBonusRate = 1f;
                            _duration = 0f;
                            EffectRoot.SetActive(false);
                        }
                        
                        // Clearing _updater stops further ticking until the next press installs a
                        // new delegate.
                        if(_coolTime <= 0f)
                        {
                            _coolTime = 0f;
                            _updater = null;
                        }
                    };
                break;
                case eItemType.StopTimer:
                    // Sets the main game's stop-timer flag, which the delegate clears when the
                    // duration ends.
                    DhRoot.Instance.Manager.Scene_MainGame.State.IsStopTimer = true;
                    _updater = delegate ()
                    {
                        _coolTime -= DhScene_MainGame.DeltaTime;
                        _duration -= DhScene_MainGame.DeltaTime;

                        if(null != ItemDurationImage)
                        {
                            ItemDurationImage.fillAmount = Mathf.Max(0f, _coolTime / CoolTime);
                        }

                        if(_duration <= 0f && DhRoot.Instance.Manager.Scene_MainGame.State.IsStopTimer)
                        {
                            DhRoot.Instance.Manager.Scene_MainGame.State.IsStopTimer = false;
                            _duration = 0f;
                            EffectRoot.SetActive(false);
                        }
                        
                        if(_coolTime <= 0f)
                        {
                            _coolTime = 0f;
                            _updater = null;
                        }
                    };
                break;
                case eItemType.Hint:
                    var stageQuiz = DhRoot.Instance.StageQuiz;
                    // Hint blocks turn on now and turn off when the duration ends. The captured
                    // stageQuiz ensures the delegate acts on the same quiz.
                    stageQuiz.SetHintBlocks(true);
                    _updater = delegate ()
                    {
                        _coolTime -= DhScene_MainGame.DeltaTime;
                        _duration -= DhScene_MainGame.DeltaTime;

                        if(null != ItemDurationImage)
                        {
                            ItemDurationImage.fillAmount = Mathf.Max(0f, _coolTime / CoolTime);
                        }

                        // The IsActiveHint check keeps the hint from being turned off twice.
                        if(_duration <= 0f && stageQuiz.IsActiveHint)
                        {
                            EffectRoot.SetActive(false);
                            stageQuiz.SetHintBlocks(false);
                            _duration = 0f;
                        }
                        
                        if(_coolTime <= 0f)
                        {
                            _coolTime = 0f;
                            _updater  = null;
                        }
                    };
                break;
            }
        }
    }
}
