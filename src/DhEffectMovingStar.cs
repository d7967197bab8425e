using UnityEngine;
using DG.Tweening;

namespace Zensator.DinoHatchery {
    public class DhEffectMovingStar : DhEffectBase
    {
        public SpriteRenderer StarSpirteRenderer;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Init()
        {
            base.Init();
            // Resets the star's scale and alpha on each reuse and replays a 0.5 s shrink-and-fade.
            // DOKill(true) first completes any tweens left from the last use.
            if (null != StarSpirteRenderer)
            {
                StarSpirteRenderer.transform.DOKill(true);
                StarSpirteRenderer.DOKill(true);
                StarSpirteRenderer.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
                StarSpirteRenderer.color = Color.white;
                StarSpirteRenderer.transform.DOScale(0.01f, 0.5f);
                StarSpirteRenderer.DOFade( 0, 0.5f);
            }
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
            base.Update();
        }
    }
}
