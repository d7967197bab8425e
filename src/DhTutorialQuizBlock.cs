/*
 * Tutorial quiz block. A click toggles its highlight and reports it to DhTutorial, which compares
 * the two selected blocks by Value. A match calls Turn, which spawns a Click effect and starts a
 * Y-axis flip that Update animates, swapping the front face for the back halfway through. A
 * mismatch calls Shake. OnEnable resets rotation, faces and highlight.
 */
using Zensator.DinoHatchery;

using UnityEngine;

using DG.Tweening;

namespace Zensator.DinoHatchery
{
    public class DhTutorialQuizBlock : DhBaseObject
    {
        public int Value;
        public GameObject Selected;
        public GameObject Front;
        public GameObject Back;

        private bool _rotateY;
        /// <summary>
        /// Time since Turn, in unscaled game time, driving the flip.
        /// </summary>
        private float _deltaTime;

        // Use this for initialization
        public void OnEnable()
        {
            _rotateY = false;
            _deltaTime = 0f;
            transform.rotation = Quaternion.identity;
            Selected.SetActive(false);
            Front.SetActive(true);
            Back.SetActive(false);
        }
        // Update is called once per frame
        public void Update()
        {
            if (_rotateY)
            {
                _deltaTime += Time.deltaTime;
                var rotate_speed = 3f;

                var rot = Vector3.zero;
                // Lerp clamps its factor at 1, so with speed 3 the flip reaches 180° after about
                // 0.33 s. The faces swap once it passes 90°, at about 0.17 s.
                rot.y = Mathf.Lerp(0, 180, _deltaTime * rotate_speed);
                if (rot.y >= 90 && Back.activeSelf == false)
                {
                    Back.SetActive(true);
                    Front.SetActive(false);
                }
                transform.rotation = Quaternion.Euler(rot);
            }
        }
        public void Shake(float duration = 0.2f, float strength = 15f, int vibrato = 30)
        {
            // DOTween shake of the position using the given duration, strength and vibrato.
            transform.DOShakePosition(duration, strength, vibrato);
        }
        public void Turn()
        {
            _rotateY = true;
            var effect = DhEffectManager.Instance.Add<DhEffectBase>(
                DhEffectManager.Instance.Prefabs.Click);
            // The effect is placed at this block's x and y, at a depth of z = 5.
            effect.transform.position = 
                new Vector3(transform.position.x, transform.position.y, 5f);
        }
        public bool IsAnswer(DhTutorialQuizBlock otherQuiz)
        {
            // Two blocks match when their Values are equal.
            return Value == otherQuiz.Value;
        }
        public void OnClick_Block()
        {
            if (DhTutorial.CanSelect == false)
                return;
            // The highlight's current visibility doubles as the selection state.
            var to_select = !Selected.activeSelf;
            Selected.SetActive(to_select);

            if (to_select)
            {
                // 선택
                DhTutorial.AddQuizBlock(this);
            }
            else
            {
                // 선택 취소
                DhTutorial.RemoveQuizBlock(this);
            }
        }
    }
}
