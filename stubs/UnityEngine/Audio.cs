// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): there is no sound; sources and mixers keep their settings.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioMixerGroup outputAudioMixerGroup;
        public bool mute;
        public float volume = 1f;

        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
