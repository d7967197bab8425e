/*
 * Runs a two-phase stage start countdown through a per-frame delegate that replaces itself: three
 * seconds of ready text, then a count that fades and shrinks each digit and plays a tick or start
 * sound. When the count ends it turns on the game's correction timer, restores time scale, flips
 * the quiz blocks and destroys itself. Destruction fires OnComplete.
 */
namespace Zensator.DinoHatchery
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class DhStageCountDown : DhBaseObject
    {
        public Image BackgroundImage;
        public Text DurationText;
        private float _readyDelay = 3f;
        /// <summary>
        /// Just under 4, so the count shows 3, 2 and 1, then the start text, each fading as the
        /// fractional part drops.
        /// </summary>
        private float _duration = 3.98f;
        private Action _updater;
        private int _prevSecond;
        private bool _selfDestroy;
        public float Duration { get { return _duration; } set { _duration = value; } }
        public Action OnComplete;

        public void Awake()
        {
            if(null != DurationText)
            {
                DurationText.text = "준 비!!";
            }

            // The first delegate only burns the ready delay, then installs the counting delegate,
            // so Update just invokes whichever phase is current.
            _updater = delegate ()
            {
                _readyDelay -= Time.deltaTime;
                if(_readyDelay < 0f)
                {
                    _updater = delegate ()
                    {
                        if(_selfDestroy)
                        {
                            Destroy(gameObject);
                            return;
                        }
                        if(_duration < 0)
                        {
                            _duration = 0;
                        }
                        var nowSecond = (int)_duration;
                        if(null != DurationText)
                        {
                            DurationText.text = 0 < nowSecond ? nowSecond.ToString() : "시 작!!";
        
                            // The fractional part serves as both alpha and the time left in this
                            // digit: at 2.4 the text shows 2 at alpha 0.4.
                            var alpha = _duration % 1f;
                            // _prevSecond starts at 0, so the first counting frame at 3 counts as
                            // a change and plays the first tick.
                            if(nowSecond != _prevSecond)
                            {
                                JSoundManager.Instance.PlayEffectSync(0 < nowSecond ? DhBase.CountDownSoundFileName : DhBase.StartSoundFileName, 0.9f);
                                DurationText.transform.DOKill(true);
                                DurationText.transform.localScale = Vector3.one;
                                if(0 < nowSecond)
                                {
                                    // The shrink lasts the rest of this second, so each digit
                                    // reaches zero scale as the next appears; the final 0 is not
                                    // shrunk.
                                    DurationText.transform.DOScale(0f, alpha).SetEase(Ease.InExpo);
                                }
                            }

                            var desireColor = DurationText.color;
                            desireColor.a = alpha;
                            DurationText.color = desireColor;
                            // Ends once the start text fades below alpha 0.1, that is, with under
                            // 0.1 seconds left.
                            if(nowSecond <= 0 && desireColor.a < 0.1f)
                            {
                                if(null != DurationText)
                                {
                                    DurationText.transform.DOKill(true);
                                }
                                DhRoot.Instance.Scene_MainGame.State.IsCorrectionTimer = true;
                                DhScene_MainGame.TimeScale = 1f;
                                DhRoot.Instance.StageQuiz.ReverseAllBlocks(true);
                                
                                _updater = null;
                                Destroy(gameObject);
                                return;
                            }
                        }
                        _prevSecond = nowSecond;
                        _duration -= Time.deltaTime;
                    };
                }
            };
        }
        public void Update()
        {
            _updater?.Invoke();
        }
        public void OnDestroy()
        {
            OnComplete?.Invoke();
        }
    }
}
