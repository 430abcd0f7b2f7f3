/*
 * Each audio source's mute flag is the combination of a saved on/off setting and one shared
 * temporary mute. Setting either property writes PlayerPrefs and then recomputes both flags
 * through UpdateMute. MuteTemporarily changes only the in-memory flag and recomputes the same way.
 * Awake applies the saved state once at start, and sound effects play as one-shots on their own
 * source.
 */
using UnityEngine;

// The game's music and sound effects: each can be turned off in the settings (kept in PlayerPrefs), and both are muted
// while the game is paused.
class AudioManager : SingletonBehaviour<AudioManager>
{
    const string MusicEnabledKey = "IXVIVANRacer/MusicEnabled";
    const string SoundEffectsEnabledKey = "IXVIVANRacer/SoundEffectsEnabled";

    [SerializeField]
    private AudioSource _musicAudioSource;
    [SerializeField]
    private AudioSource _soundEffectsAudioSource;
    [SerializeField]
    private AudioClip _buttonPressSound;
    [SerializeField]
    private AudioClip _popUpSound;

    private bool _isMutedTemporarily;

    public bool MusicEnabled
    {
        // A missing key reads as 1, so both settings count as on until they are first switched
        // off.
        get { return PlayerPrefs.GetInt(MusicEnabledKey, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
            UpdateMute();
        }
    }

    public bool SoundEffectsEnabled
    {
        get { return PlayerPrefs.GetInt(SoundEffectsEnabledKey, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(SoundEffectsEnabledKey, value ? 1 : 0);
            UpdateMute();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        UpdateMute();
    }

    public void MuteTemporarily(bool mute)
    {
        _isMutedTemporarily = mute;
        UpdateMute();
    }

    public void PlayButtonPressSound(AudioClip clip = null)
    {
        // A null clip falls back to the default button sound.
        _soundEffectsAudioSource.PlayOneShot(clip != null ? clip : _buttonPressSound);
    }

    public void PlayPopUpSound()
    {
        _soundEffectsAudioSource.PlayOneShot(_popUpSound);
    }

    private void UpdateMute()
    {
        // The temporary mute overrides the settings. Clearing it restores whatever the saved
        // settings say rather than forcing sound on.
        _musicAudioSource.mute = _isMutedTemporarily || !MusicEnabled;
        _soundEffectsAudioSource.mute = _isMutedTemporarily || !SoundEffectsEnabled;
    }
}
