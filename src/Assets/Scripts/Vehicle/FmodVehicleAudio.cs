using UnityEngine;

// The vehicle's engine sound: it plays from Setup until Stop; the human's engine plays
// louder than the other vehicles'.
class FmodVehicleAudio : MonoBehaviour
{
    [SerializeField]
    private AudioSource _engineAudioSource;
    [SerializeField]
    private float _otherVehicleVolume = 0.5f;

    public void Setup(bool isHuman)
    {
        // The human's engine plays at full volume; other vehicles play at _otherVehicleVolume,
        // which is 0.5 unless set in the Inspector.
        _engineAudioSource.volume = isHuman ? 1f : _otherVehicleVolume;
        _engineAudioSource.Play();
    }

    public void Stop()
    {
        _engineAudioSource.Stop();
    }
}
