/*
 * Loads one race event's track, spawns a single AI-driven vehicle and watches it drive for tuning.
 * Each frame it records speed, desired speed and upcoming corner angle into bounded histories, and
 * times the car per spline segment. Timing waits until the track spline is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class AIOptimiser : SingletonBehaviour<AIOptimiser>
{
	[SerializeField] private string _vehicleName;
	[SerializeField] private RaceEventConfig _raceEventConfig;
	[SerializeField] private bool m_renderDebug;

	private readonly Queue<float> _speedHistory = new Queue<float>();
	private readonly Queue<float> _cornerAngleHistory = new Queue<float>();
	private readonly Queue<float> _desiredSpeedHistory = new Queue<float>();

	private Texture2D _whiteTexture;
	private GUIStyle _centredLabelStyle;
	private GUIStyle _labelStyle;

	private Vehicle _currentVehicle;
	private float[] _times;
	private int _lastSegment;
	private float _currentLapTime;

	/// <summary>
	/// Only the spawn point with the lowest Position is used, so exactly one AI car is placed.
	/// </summary>
	private void Start()
	{
		SingletonBehaviour<TrackController>.Instance.Setup(_raceEventConfig, GameController.RaceMode.Normal);

		var spawnpoints = FindObjectsOfType<VehicleSpawnPoint>()
			.OrderBy(x => x.Position)
			.Take(1)
			.ToArray();

		_currentVehicle = LoadAIVehicle(spawnpoints[0],
			Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(_vehicleName));
		_currentVehicle.AIEnabled = true;

		SingletonBehaviour<LoadingScreen>.Instance.Hide();
	}

	private Vehicle LoadAIVehicle(VehicleSpawnPoint spawnpoint, VehicleConfig vehicleConfig)
	{
		var vehicle = LoadVehicle(spawnpoint, vehicleConfig);
		vehicle.Setup(false, "AI Test", vehicleConfig.DefaultExteriorColor, vehicleConfig, _raceEventConfig.NumberOfLaps);
		return vehicle;
	}

	private Vehicle LoadVehicle(VehicleSpawnPoint spawnpoint, VehicleConfig vehicleConfig)
	{
		var vehicleObject = Instantiate(vehicleConfig.Load(VehicleConfig.PrefabType.InGame),
			spawnpoint.transform.position, spawnpoint.transform.rotation);
		vehicleObject.SetActive(true);

		return vehicleObject.GetComponent<Vehicle>();
	}

	/// <summary>
	/// Does nothing until the spline is loaded, then sizes _times with one slot per segment.
	/// Entering a segment sets _currentLapTime to the time since the car last entered that same
	/// segment, so the lap time updates at every segment rather than only at the finish; on the
	/// first pass the slot is 0 and the value is just Time.time.
	/// </summary>
	private void Update()
	{
		if (_times == null)
		{
			if (SingletonBehaviour<TrackController>.Instance.IsSplineLoaded)
			{
				_times = new float[SingletonBehaviour<TrackController>.Instance.Spline.Count];
			}
			else
			{
				return;
			}
		}

		StoreCurrentStateForDebug();

		var currentSegment =
			SingletonBehaviour<TrackController>.Instance.Spline.TFToSegmentIndex(_currentVehicle.CurrentSplineT, FluffyUnderware.Curvy.CurvyClamping.Clamp);
		if (_lastSegment != currentSegment)
		{
			_currentLapTime = Time.time - _times[currentSegment];
			_times[currentSegment] = Time.time;
			_lastSegment = currentSegment;
		}
	}

	private void StoreCurrentStateForDebug()
	{
		_speedHistory.Enqueue(_currentVehicle.Speed);
		_desiredSpeedHistory.Enqueue(_currentVehicle.VehicleAI.DesiredSpeed);
		// The look-ahead distance scales with speed: at half of MaxSpeed it is half of
		// DistanceAheadToCalculateCornerFrom.
		_cornerAngleHistory.Enqueue(_currentVehicle.VehicleAI.GetUpcomingCornerAngle((_currentVehicle.Speed / _currentVehicle.MaxSpeed) * _currentVehicle.VehicleConfig.AISteeringConfig.DistanceAheadToCalculateCornerFrom));

		// All three queues are filled together, so checking one keeps their lengths equal and caps
		// each at 1000 samples.
		if (_speedHistory.Count > 1000)
		{
			_speedHistory.Dequeue();
			_desiredSpeedHistory.Dequeue();
			_cornerAngleHistory.Dequeue();
		}
	}
}
