using GoogleARCore;
using UnityEngine;

class ARManager : MonoBehaviour
{
    public enum ARSupportState
    {
        Unknown,
        NotSupported,
        SupportedButNotInstalled,
        Supported
    }

    public enum ScanningState
    {
        Initializing,
        Scanning,
        PlacingObject,
        ObjectPlaced
    }

    const string _cameraPermissionName = "android.permission.CAMERA";

    [SerializeField] private Camera _arCamera;
    [SerializeField] private GameObject _planeVisualiser;

    private static ARSupportState _supportState = ARSupportState.Unknown;
    private static AsyncTask<ApkAvailabilityStatus> _availabilityCheck;

    private GameObject _placedObject;
    // Where the placed object stands in the room, as ARCore tracks it.
    private Pose _anchor = new Pose(Vector3.zero, Quaternion.identity);
    private bool _showPlanes;
    private bool _isRunning;

    public static ARSupportState ARSupportedState
    {
        get
        {
            if (_availabilityCheck.IsComplete)
            {
                _supportState = ToSupportState(_availabilityCheck.Result);
                // Asked again for next time: ARCore may be installed meanwhile.
                _availabilityCheck = Session.CheckApkAvailability();
            }

            return _supportState;
        }
    }

    public ScanningState CurrentState { get; private set; }
    public bool IsObjectLockedInPosition { get; set; }
    public float ArToWorldScale { get; set; } = 1f;

    public Camera ARCamera
    {
        get { return _arCamera; }
    }

    // ARCore answers on a later frame, so it's asked as the game loads, to be known when the garage first shows.
    [RuntimeInitializeOnLoadMethod]
    static void CheckARSupport()
    {
        _availabilityCheck = Session.CheckApkAvailability();
    }

    private static ARSupportState ToSupportState(ApkAvailabilityStatus status)
    {
        switch (status)
        {
            case ApkAvailabilityStatus.SupportedInstalled:
                return ARSupportState.Supported;
            case ApkAvailabilityStatus.SupportedNotInstalled:
            case ApkAvailabilityStatus.SupportedApkTooOld:
                return ARSupportState.SupportedButNotInstalled;
            case ApkAvailabilityStatus.UnsupportedDeviceNotCapable:
                return ARSupportState.NotSupported;
            default:
                return ARSupportState.Unknown;
        }
    }

    // As ARCore's session does when it starts: asks for the camera and for ARCore to be installed if they're missing.
    public void Begin(bool showPlanes)
    {
        _showPlanes = showPlanes;
        _isRunning = true;
        CurrentState = ScanningState.Initializing;

        if (!AndroidPermissionsManager.IsPermissionGranted(_cameraPermissionName))
        {
            AndroidPermissionsManager.RequestPermission(_cameraPermissionName);
        }

        if (ARSupportedState == ARSupportState.SupportedButNotInstalled)
        {
            Session.RequestApkInstallation(true);
        }
    }

    public void End()
    {
        _isRunning = false;
        Destroy(gameObject);
    }

    public void StartPlacingObject(GameObject objectToPlace, float scale)
    {
        _placedObject = objectToPlace;
        _placedObject.SetActive(false);
        ArToWorldScale = scale;
        IsObjectLockedInPosition = false;
    }

    private void Update()
    {
        if (!_isRunning)
        {
            return;
        }

        if (Session.Status != SessionStatus.Tracking)
        {
            CurrentState = ScanningState.Initializing;
            _planeVisualiser.SetActive(false);
            return;
        }

        Pose devicePose = Frame.Pose;
        TrackableHit hit;
        bool isFloorFound = Frame.Raycast(devicePose.position, devicePose.rotation * Vector3.forward, out hit, float.PositiveInfinity, TrackableHitFlags.PlaneWithinPolygon);

        if (_placedObject == null)
        {
            CurrentState = ScanningState.Scanning;
        }
        else if (IsObjectLockedInPosition && _placedObject.activeSelf)
        {
            CurrentState = ScanningState.ObjectPlaced;
        }
        else if (isFloorFound)
        {
            _anchor = new Pose(hit.Pose.position, Quaternion.Euler(0f, devicePose.rotation.eulerAngles.y, 0f));
            _placedObject.SetActive(true);
            CurrentState = ScanningState.PlacingObject;
        }
        else
        {
            CurrentState = ScanningState.Scanning;
        }

        // The object keeps its place and size in the game's world (a race's cars are spawned there, full size): the
        // camera moves around it as the device moves around the anchor, ArToWorldScale times as far, so that the
        // object shows at 1/ArToWorldScale of its size where it was placed.
        Quaternion roomToWorld = (_placedObject == null ? Quaternion.identity : _placedObject.transform.rotation) * Quaternion.Inverse(_anchor.rotation);
        Vector3 origin = _placedObject == null ? Vector3.zero : _placedObject.transform.position;
        Vector3 ToWorld(Vector3 roomPosition) => origin + roomToWorld * (roomPosition - _anchor.position) * ArToWorldScale;
        _arCamera.transform.position = ToWorld(devicePose.position);
        _arCamera.transform.rotation = roomToWorld * devicePose.rotation;
        _planeVisualiser.SetActive(_showPlanes && isFloorFound);
        if (isFloorFound)
        {
            _planeVisualiser.transform.position = ToWorld(((DetectedPlane)hit.Trackable).CenterPose.position);
        }
    }
}
