/*
 * Shows the end-of-stage result: SetResult picks the crown or skull visuals and label, opens the
 * screen, and writes star counts and unlocks into the shared stage table. While the screen is
 * open, Update pulses the alpha of both glow images together. The exit, rank and replay buttons
 * play a click sound and forward to the main game, and a flag lets only the first press through.
 */
namespace Zensator.DinoHatchery
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.Scripting;
    using UnityEngine.UI;

    [Preserve]
    public class DhScene_Result : JScene
    {
        [Serializable]
        public class NSetting
        {
            public GameObject[] Lables          = new GameObject[2];
            public GameObject CrownRoot;
            public GameObject SkullRoot;
            public Image CrownGrowImage;
            public Image SkullGrowImage;
        }
        
        private const float MaxAlpha = 0.55f;
        private const float MinAlpha = 0.2f;
        private float _radian;
        /// <summary>
        /// Set by the first accepted button press and blocks the others. It is cleared by OnEnable
        /// or ResetSelectButton.
        /// </summary>
        private bool _isSelect;

        public void ResetSelectButton()
        {
            _isSelect = false;
        }
        
        public bool IsSelectButton()
        {
            return _isSelect;
        }
        
        public NSetting Setting = new NSetting();
        
        public void Awake()
        {
        }
        
        public override void OnEnable()
        {
            base.OnEnable();
            _radian = 0.0f;
            _isSelect = false;
        }

        public override void OnDisable()
        {
            base.OnDisable();
        }

        public void SetResult(bool isSuccess)
        {
            foreach (var go in Setting.Lables)
            {
                go.SetActive(false);
            }

            Setting.CrownRoot.SetActive(isSuccess);
            Setting.SkullRoot.SetActive(!isSuccess);
            Setting.Lables[isSuccess ? 0 : 1].SetActive(true);

            // Activating the object runs OnEnable when it was inactive, which resets the pulse and
            // the press flag.
            gameObject.SetActive(true);

            var stage     = DhNetDataCenter.Stage    - 1;
            var subStage  = DhNetDataCenter.SubStage - 1;
            var stageInfo = DhNetDataCenter.StageInfos[(int)DhNetDataCenter.Grade, stage, subStage];
            if (isSuccess)
            {
                stageInfo.StarCount = 3;
                // Stage and SubStage are 1-based while the table is 0-based, so SubStage used as
                // an index points at the next sub-stage: SubStage 3 clears index 2 and unlocks
                // index 3. The cap keeps the index at 8 or below, so SubStage 9 gives index 8, the
                // cleared entry itself.
                var nextIndex = Mathf.Min(DhNetDataCenter.SubStage, 8);
                stageInfo = DhNetDataCenter.StageInfos[(int)DhNetDataCenter.Grade, stage, nextIndex];
                stageInfo.IsLock = false;
            }
            else
            {
                var mainGame = DhRoot.Instance.Scene_MainGame;
                if (null != mainGame)
                {
                    // Stars come from the share of correct answers: 0.3 or less gives 0, 0.65 or
                    // less gives 1, anything above gives 2. For example, 7 of 10 gives 0.7 and 2
                    // stars.
                    var correctRate = (float)mainGame.State.CorrectCount / mainGame.StageQuiz.AllAnswerCount;
                    if (correctRate <= 0.3f)
                    {
                        stageInfo.StarCount = 0;
                    }
                    else if (correctRate <= 0.65f) 
                    {
                        stageInfo.StarCount = 1;
                    }
                    else
                    {
                        stageInfo.StarCount = 2;
                    }
                }
            }
        }

        public void Update()
        {
            var color = Setting.CrownGrowImage.color;
            _radian += Time.deltaTime;
            // Abs(cos) swings between 0 and 1 every π seconds and is clamped to the 0.2 to 0.55
            // range, so the alpha is 0.55 at 0 seconds and bottoms at 0.2 near 1.57 seconds.
            color.a = Mathf.Min(Mathf.Max(Mathf.Abs(Mathf.Cos(_radian)), MinAlpha), MaxAlpha);
            Setting.CrownGrowImage.color = color;
            var skullColor = Setting.SkullGrowImage.color;
            skullColor.a = color.a;
            Setting.SkullGrowImage.color = skullColor;
        }

        public void OnClick_Exit()
        {
            // The click sound plays before the guard, so repeated presses are still heard.
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
            
            if (_isSelect)
            {
                return;
            }
            
            _isSelect = true;
            DhRoot.Instance.Scene_MainGame.OnClick_Exit();
        }

        public void OnClick_Rank()
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
            
            if (_isSelect)
            {
                return;
            }
            
            _isSelect = true;
            DhRoot.Instance.Scene_MainGame.OnClick_Rank();
        }

        public void OnClick_Replay()
        {
            JSoundManager.Instance.PlayEffectSync(DhBase.ButtonClickSoundFileName, 0.9f);
            
            if (_isSelect)
            {
                return;
            }
            
            _isSelect = true;
            DhRoot.Instance.Scene_MainGame.OnClick_Replay();
        }
    }
}
