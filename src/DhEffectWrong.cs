/*
 * Displays a randomly picked sprite that grows with a tween and fades out, then removes itself
 * through the base effect's Destroy. Awake caches the RectTransform that Init and RandomPosition
 * both use. Init resets the fade and starts the scale tween, and Update drives the fade from the
 * manager's shared DeltaTime.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    public class DhEffectWrong : DhEffectBase
    {
        /// <summary>
        /// Fade progress, counted down from 1. Init resets it so a reused effect fades again from
        /// full.
        /// </summary>
        private float _alpha = 1f;

        public Sprite[] WrongSprites;
        public Image WrongImage;

        private RectTransform _rectTransform;

        public override void Awake()
        {
            base.Awake();

            if (null == _rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
        }

        public override void Init()
        {
            base.Init();

            _alpha = 1f;

            //Image init
            {
                // With int bounds, Random.Range excludes the upper one, so every index is valid,
                // but the array must hold at least one sprite.
                var spr = WrongSprites[Random.Range(0, WrongSprites.Length)];
                WrongImage.sprite = spr;
            }
            //Transform init
            {
                _rectTransform.localScale = Vector3.one * Random.Range(0.2f, 0.6f);
                // The target is the start scale plus 0.5, e.g. 0.4 tweens to 0.9 over 0.7 to 0.9
                // seconds.
                _rectTransform.DOScale(_rectTransform.localScale.x + 0.5f, Random.Range(0.7f, 0.9f)).SetEase(Ease.OutExpo);
            }
        }

        public void RandomPosition(Vector3 pos)
        {
            float px = Random.Range(-1f, 1f);
            // py has magnitude Sqrt(1 - px), from 0 at px = 1 up to about 1.41 at px = -1, e.g. px
            // = 0.5 gives 0.71, with a coin flip for the sign.
            float py = Mathf.Sqrt(1f - px) * (1 == Random.Range(0, 2) ? -1 : 1);
            var targetPos = pos + new Vector3(px, py, 0);
            _rectTransform.position = targetPos;
        }

        public override void OnEnable()
        {
            base.OnEnable();
        }
        public override void OnDisable()
        {
            base.OnDisable();
        }
        public override void OnDestroy()
        {
        }

        public override void Update()
        {
            // At 0.2 per unit of manager time, the effect lasts 5 units from full alpha;
            // base.Update runs only while it is still alive.
            _alpha -= DhEffectManager.DeltaTime * 0.2f;

            if (_alpha <= 0)
            {
                Destroy(false);
            }
            else
            {
                var col = WrongImage.color;
                col.a =
                    Mathf.Max(0f, JUtil.GetEaseCurveValue(eEaseCurveType.EaseOutExpo, _alpha, 1f, 0f));
                WrongImage.color = col;

                base.Update();
            }
        }
    }
}
