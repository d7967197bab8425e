/*
 * Holds the options panel and the two sound toggles, and publishes itself through the static
 * Instance. Awake turns both sounds on and hides the panel. Each sound click handler flips its
 * flag, swaps the speaker icon and passes the matching mute state to JSoundManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    public class DhOptionManager : MonoBehaviour
    {
        public static DhOptionManager Instance;

        [System.Serializable]
        public class NSoundSetting
        {
            public bool UseBackgroundSound;
            public bool UseEffectSound;

            public Image BackgroundSoundImage;
            public Image EffectSoundImage;

            /// <summary>
            /// Index 0 is shown while the sound is on, index 1 while it is muted.
            /// </summary>
            public Sprite[] SpeakerIcons = new Sprite[2];
        }

        public NSoundSetting SoundSetting = new NSoundSetting();

        public GameObject OptionGO;
        public GameObject OptionFadeGO;

        public void Awake()
        {
            Instance = this;

            SoundSetting.UseBackgroundSound = true;
            SoundSetting.UseEffectSound = true;

            setActive(false);
        }

        private bool isActive()
        {
            // The panel counts as open only when both objects are active.
            return OptionFadeGO.activeSelf && OptionGO.activeSelf;
        }

        private void setActive(bool isActive)
        {
            OptionFadeGO.SetActive(isActive);
            OptionGO.SetActive(isActive);
        }

        public void OnClick_Open()
        {
            // If only one of the two objects is active this reads as closed, so a click opens both
            // rather than hiding them.
            setActive(!isActive());
        }
        public void OnClick_Close()
        {
            setActive(false);
        }
        public void OnClick_BackgroundSound()
        {
            SoundSetting.UseBackgroundSound = !SoundSetting.UseBackgroundSound;

            SoundSetting.BackgroundSoundImage.sprite =
                SoundSetting.SpeakerIcons[SoundSetting.UseBackgroundSound ? 0 : 1];

            // The sound manager takes a mute flag, which is the inverse of the use flag.
            JSoundManager.Instance.SetMuteBGM(!SoundSetting.UseBackgroundSound);
        }
        public void OnClick_EffectSound()
        {
            SoundSetting.UseEffectSound = !SoundSetting.UseEffectSound;

            SoundSetting.EffectSoundImage.sprite =
                SoundSetting.SpeakerIcons[SoundSetting.UseEffectSound ? 0 : 1];

            JSoundManager.Instance.SetMuteEffect(!SoundSetting.UseEffectSound);
        }
    }
}
