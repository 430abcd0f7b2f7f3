/*
 * Debug panel, hidden on Awake and opened with the RecordVehicle console command, that records the
 * player vehicle relative to the track and saves the result to a file. The record button toggles:
 * the first press reuses or attaches a VehicleRecorder on the player vehicle and starts it, and
 * the second press disables it. Saving writes under the persistent data path, in a folder for the
 * current event, using a file name taken from the medal toggles.
 */
using Opencoding.CommandHandlerSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class VehicleRecorderUI : MonoBehaviour
{
    enum RecorderState { Idle, Recording, PlayingBack }
    [SerializeField] Toggle _goldToggle;
    [SerializeField] Toggle _silverToggle;
    [SerializeField] Toggle _bronzeToggle;
    [SerializeField] TextMeshProUGUI _recordButtonText;

    RecorderState _recorderState;
    VehicleRecorder _vehicleRecorder;

    void Awake()
    {
        CommandHandlers.RegisterCommandHandlers(this);
        gameObject.SetActive(false);
    }

    [CommandHandler(Name = "RecordVehicle")]
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void StartRecording()
    {
        // The same button stops an active recording.
        if (_recorderState == RecorderState.Recording)
        {
            StopRecording();
            return;
        }

        _recorderState = RecorderState.Recording;
        Vehicle vehicle = SingletonBehaviour<RaceController>.Instance.PlayerVehicle;
        _vehicleRecorder = vehicle.GetComponent<VehicleRecorder>();
        if (_vehicleRecorder == null)
        {
            _vehicleRecorder = vehicle.gameObject.AddComponent<VehicleRecorder>();
        }

        _vehicleRecorder.enabled = true;
        _vehicleRecorder.StartRecording(SingletonBehaviour<RaceController>.Instance.TrackGameObject.transform);
        _recordButtonText.text = "Stop";
    }

    public void StopRecording()
    {
        _recordButtonText.text = "Record";
        _recorderState = RecorderState.Idle;
        // The recorder stays attached, so SaveRecording can still save it after recording stops.
        _vehicleRecorder.enabled = false;
    }

    public void SaveRecording()
    {
        if (_vehicleRecorder == null)
        {
            Debug.LogWarning("Nothing recorded to save");
            return;
        }

        // Gold is the default when neither silver nor bronze is on, and silver takes priority if
        // both are on.
        string raceType = "gold";
        if (_silverToggle.isOn)
        {
            raceType = "silver";
        }
        else if (_bronzeToggle.isOn)
        {
            raceType = "bronze";
        }

        var directory = Application.persistentDataPath + "/GhostRecordings/" + SingletonBehaviour<RaceController>.Instance.CurrentEventConfig.InternalName;
        // CreateDirectory does nothing when the folder already exists, so saving again overwrites
        // the same file.
        System.IO.Directory.CreateDirectory(directory);
        string filename = (directory + "/" + raceType) + ".bytes";
        _vehicleRecorder.Save(filename);
        Debug.Log("Saved as " + filename);
    }
}
