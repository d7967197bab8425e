using System.Linq;
using UnityEngine;

namespace Zensator
{
    /// <summary>
    /// Plays the music and the effects by clip name through the engine's audio sources.
    /// </summary>
    public class JSoundManager : MonoBehaviour
    {
        public static JSoundManager Instance;

        public AudioClip[] Clips;
        public AudioSource BGMSource;
        public AudioSource EffectSource;

        public void Awake()
        {
            Instance = this;
        }

        private AudioClip findClip(string clipName)
        {
            var clip = Clips.FirstOrDefault(c => c.name == clipName);
            if (null == clip)
            {
                Debug.LogWarning("No sound clip: " + clipName);
            }
            return clip;
        }

        public void PlayBGM(string clipName, bool loop)
        {
            BGMSource.clip = findClip(clipName);
            BGMSource.loop = loop;
            BGMSource.Play();
        }

        /// <summary>
        /// Plays an effect at once; a muted effect is not played. There is one effect source, so
        /// the channel is not used.
        /// </summary>
        public void PlayEffectSync(string clipName, float volume = 1f, int channel = 0)
        {
            if (EffectSource.mute)
            {
                return;
            }
            var clip = findClip(clipName);
            if (null != clip)
            {
                EffectSource.PlayOneShot(clip, volume);
            }
        }

        public void SetBGMPitch(float pitch)
        {
            BGMSource.pitch = pitch;
        }

        public void SetMuteBGM(bool mute)
        {
            BGMSource.mute = mute;
        }

        public void SetMuteEffect(bool mute)
        {
            EffectSource.mute = mute;
        }
    }
}
