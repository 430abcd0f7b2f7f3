/*
 * Drives a vehicle from keyboard or AI requests. Each frame Update smooths the steering request,
 * passes all inputs to VehicleController, then clears them. It also tracks the nearest spline
 * position and the signed offset from the track centre. When a controlled car stays slow for too
 * long, it is respawned on the spline. RaceState is created in Setup, and FixedUpdate and Update
 * use it only while IsRacing is set.
 */
using UnityEngine;
using Assets.Scripts;
using EVP;
using FluffyUnderware.Curvy;
using TMPro;

class Vehicle : MonoBehaviour, ISteerableVehicle
{
    [SerializeField]
    private float _wheelbaseWidth = 1;
    [SerializeField]
    private float _steeringAnimationSpeed = 2;
    [SerializeField]
    private float _wallBounceForce = 1000;
    [SerializeField]
    private float _minVelocityForRespawn = 2;
    [SerializeField]
    private float _timeBeforeRespawn = 1;
    /// <summary>
    /// This maps speed to tire friction. With the default curve, speed 10 gives 3, speed 25 gives
    /// 2, and 17.5 gives 2.5.
    /// </summary>
    [SerializeField]
    private AnimationCurve _speedToFrictionAnimationCurve = AnimationCurve.Linear(10, 3, 25, 2);

    private VehicleController _vehicleController;
    
    public const float GlobalRadius= 1.2f;

    /// <summary>
    /// These requests last one frame. Update applies them, then resets them to 0.
    /// </summary>
    private float _steerInput;
    private float _throttleInput;
    private float _brakeInput;

    [SerializeField]
    private GameObject _humanIndicator;

    [SerializeField]
    private TextMeshPro _debugText;

    public float SteerInput => _steerInput;

    public Rigidbody Rigidbody { get; private set; }

    //----------------------------------------------------------------

    public float OffsetFromTrackCentre { get; private set; }

    public float CurrentSplineT { get; private set; }
    public VehicleRaceState RaceState { get; private set; }
    public VehicleAI VehicleAI { get; private set; }
    public VehicleConfig VehicleConfig { get; private set; }
    //----------------------------------------------------------------

    public string PlayerName => IsHumanPlayer ? I2.Loc.ScriptLocalization.Human_player_name : _playerName;

    //----------------------------------------------------------------

    public float Radius => GlobalRadius;
    /// <summary>
    /// A value of 0 means not yet computed. Update fills it once the spline is loaded.
    /// </summary>
    public float RadiusInSplineTf { get; private set; } = 0;

    //----------------------------------------------------------------

    public Vector3 Velocity => Rigidbody.velocity;
    public float Speed => Rigidbody.velocity.magnitude;
    public float MaxSpeed => _vehicleController.maxSpeedForward;
    public Vector3 Position => this.transform.position;
    public bool IsAccelerating => _vehicleController.throttleInput > 0;
    private float _smoothedSteering;

    //----------------------------------------------------------------

    private string _playerName;

	private EVP.VehicleAudio _vehicleAudio;

    public bool AIEnabled { get; set; }
    public bool IsRacing { get; set; }
    //----------------------------------------------------------------

    private bool _isHumanPlayer;
    public bool IsHumanPlayer
    {
        get
        {
            return _isHumanPlayer;
        }
        set
        {
            _isHumanPlayer = value;
            _humanIndicator.gameObject.SetActive(value);
        }
    }

	/// <summary>
	/// This respawn deadline, in Time.time seconds, is pushed forward whenever the car is moving or
	/// controls are off.
	/// </summary>
	private float _timeToRespawn = float.MaxValue;
    private CurvySpline _spline;

    //----------------------------------------------------------------

    private void Awake()
    {
        // -1 means there is no known spline position yet, so the first UpdateSplineData searches
        // the whole spline.
        CurrentSplineT = -1;
        _vehicleController = GetComponent<VehicleController>();
        Rigidbody = GetComponent<Rigidbody>();
        VehicleAI = GetComponent<VehicleAI>();
        _vehicleAudio = GetComponent<VehicleAudio>();
        _timeToRespawn = Time.time + _timeBeforeRespawn;

        _humanIndicator.gameObject.SetActive(false);

        VehicleColourer = GetComponent<VehicleColourer>();
    }

    private void Start()
    {
        _spline = TrackController.Instance.Spline;
    }

    private void FixedUpdate()
    {
        if (IsRacing)
        {
            RaceState.FixedUpdate();
        }
    }

    protected void Update()
    {
        // The frame is skipped until the track's spline is loaded.
        if(SingletonBehaviour<TrackController>.Instance == null || !SingletonBehaviour<TrackController>.Instance.IsSplineLoaded)
        {
            return;
        }

        if (RadiusInSplineTf == 0)
        {
            // This converts 1.5 times the radius (1.8 units) into a span of spline TF.
            RadiusInSplineTf = _spline.DistanceToTF(Radius * 1.5f);
        }
        
        _vehicleController.tireFriction = _speedToFrictionAnimationCurve.Evaluate(Speed);
        
        // If both arrows are held, left wins. SteerFromInput ignores the key while AI is enabled.
        if (ControlsEnabled)
        {
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                SteerFromInput(-1);
            }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                SteerFromInput(1);
            }
        }

        // The step is deltaTime * speed. At 60 fps with speed 2 that is about 0.033, so steering
        // closes about 3% of the gap each frame.
        _smoothedSteering = Mathf.Lerp(_smoothedSteering, _steerInput, Time.deltaTime * _steeringAnimationSpeed);
        _vehicleController.steerInput = _smoothedSteering;
        _vehicleController.throttleInput = _throttleInput;
        _vehicleController.brakeInput = _brakeInput;

        // Callers must send input every frame, or the controller receives 0 on the next one.
        _steerInput = 0;
        _brakeInput = 0;
        _throttleInput = 0;

        // With neither human controls nor AI active, the body turns kinematic and the controller
        // is disabled, so the car is held in place.
        bool enablePhysics = ControlsEnabled || AIEnabled;

        Rigidbody.isKinematic = !enablePhysics;
        _vehicleController.enabled = enablePhysics;


       

        // The deadline only expires once the car has stayed at or below _minVelocityForRespawn for
        // _timeBeforeRespawn seconds (1 s by default) with controls on.
        if (!ControlsEnabled || Rigidbody.velocity.magnitude > _minVelocityForRespawn)
        {
            _timeToRespawn = Time.time + _timeBeforeRespawn;
        }

        if (ControlsEnabled)
        {
            if (Time.time > _timeToRespawn || Input.GetKeyDown(KeyCode.R))
            {
                _timeToRespawn = Time.time + _timeBeforeRespawn;
                // The car is placed at the last known spline point, facing the spline tangent.
                // CurrentSplineT is still the previous frame's value here, because
                // UpdateSplineData runs afterwards.
                RespawnAt(_spline.ToWorldPosition(_spline.Interpolate(CurrentSplineT)), Quaternion.LookRotation(_spline.transform.TransformDirection(_spline.GetTangentFast(CurrentSplineT)), Vector3.up));
            }
        }
            
        
        UpdateSplineData();

        if (IsRacing)
        {
            RaceState.Update(CurrentSplineT);
        }
    }

    public void SetDebugText(string text)
    {
        _debugText.text = text;
    }

    private void UpdateSplineData()
    {
        Vector3 closestPosition;
        float tf;
        if (CurrentSplineT >= 0)
        {
            int numberToCheck = 4;

            // The search covers four segments centred on the current one, wrapping round the loop.
            // For example, segment 0 of 10 gives start Mod(-2,10)=8 and end Mod(12,10)=2.
            var start = MathUtils.Mod(_spline.TFToSegmentIndex(CurrentSplineT) - numberToCheck/2, _spline.Count);
            var end = MathUtils.Mod(start + numberToCheck, _spline.Count);

            tf = _spline.GetNearestPointTF(_spline.transform.InverseTransformPoint(transform.position), out closestPosition, start, end);
        }
        else
        {
            // With no previous position, every segment is searched.
            tf = _spline.GetNearestPointTF(_spline.transform.InverseTransformPoint(transform.position), out closestPosition);
        }


        CurrentSplineT = tf;

        var rightMove = SplineUtils.GetRightWorldSpace(_spline, tf).normalized;

        // This is the signed distance along the right vector, which is tangent × down. For tangent
        // (0,0,1) that gives (1,0,0), so positive values mean right of the centre line.
        OffsetFromTrackCentre = Vector3.Dot(transform.position - _spline.ToWorldPosition(closestPosition), rightMove);
    }

    protected void RespawnAt(Vector3 position, Quaternion rotation)
    {
        // MovePosition and MoveRotation take effect at the next physics step. Setting the
        // transform below also moves the car immediately.
        Rigidbody.MovePosition(position);
        Rigidbody.MoveRotation(rotation);

        // Velocities are cleared so the car does not keep its old momentum after the respawn.
        Rigidbody.angularVelocity = Vector3.zero;
        Rigidbody.velocity = Vector3.zero;
        Rigidbody.ResetInertiaTensor();

        transform.position = position;
        transform.rotation = rotation;
    }

    //-----------------------------------------------

    public void SteerFromInput(float steer)
    {
        if (!AIEnabled)
        {
            _steerInput = steer;
        }
    }

    /// <summary>
    /// Unlike SteerFromInput, this always applies.
    /// </summary>
    public void SteerFromAI(float steer)
    {
        _steerInput = steer;
    }

    public void Throttle(float accelerate)
    {
        _throttleInput = accelerate;
    }

    public void Brake(float brake)
    {
        _brakeInput = brake;
    }

    //-------------------

    public bool ControlsEnabled { get; set; } = false;

    //----------------------------------------------------------------

    public float TurningCircleRadius
    {
        get
        {
            // For example, width 1 and a 30° maximum angle give 1 / 0.5 = 2.
            return _wheelbaseWidth / Mathf.Sin(_vehicleController.maxSteerAngle * Mathf.Deg2Rad);
        }
    }

    public float MaxSteerAngle => _vehicleController.maxSteerAngle;

    //----------------------------------------------------------------

    public VehicleColourer VehicleColourer { get; private set; }

    //----------------------------------------------------------------

    public void Setup(bool isHuman, string playerName, VehicleColor vehicleColor, VehicleConfig vehicleConfig, int numberOfLaps)
    {
        // The setter also shows or hides the human indicator.
        IsHumanPlayer = isHuman;
        _playerName = playerName;
        VehicleConfig = vehicleConfig;

        VehicleColourer.Setup(vehicleConfig, vehicleColor, true);
        // RaceState exists only after this call, so IsRacing must not be set before Setup.
        RaceState = new VehicleRaceState(numberOfLaps);
        NumberOfLaps = numberOfLaps;

        VehicleAI.Setup(vehicleConfig);

        GetComponent<FmodVehicleAudio>().Setup(isHuman);
    }

    //----------------------------------------------------------------

    public int NumberOfLaps { get; set; }
}
