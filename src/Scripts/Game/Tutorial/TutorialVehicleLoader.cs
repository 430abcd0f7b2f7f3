/*
 * Spawns one coloured vehicle model under this object, found by asset name and colour name in
 * configuration singletons. Loading happens once, in Awake or on the first PreloadTextures call,
 * whichever comes first. PreloadTextures detaches the model and parks it in front of a camera, and
 * EndPreloading returns it to this object's origin.
 */
using UnityEngine;

class TutorialVehicleLoader : MonoBehaviour
{
    [SerializeField]
    private string _vehicleAssetName;
    [SerializeField]
    private string _colourName;
    [SerializeField]
    private VehicleConfig.PrefabType _prefabType;
    
    private GameObject _instance;

    private void Awake()
    {
        if (_instance == null)
        {
            LoadPrefab();
        }
    }

    private void LoadPrefab()
    {
        VehicleConfig vehicleConfig = Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(_vehicleAssetName);
        // A Tutorial prefab type becomes TutorialCarousel only when a benchmark has run and scored
        // under 30. A score of 25 gives TutorialCarousel, while a score of 40 or no benchmark
        // keeps Tutorial; any other serialized type is used as is.
        var prefabType = _prefabType != VehicleConfig.PrefabType.Tutorial
                    ? _prefabType
                    : (QualityManager.Instance.HasRunBenchmark && QualityManager.Instance.BenchmarkScore < 30.0f ? 
                            VehicleConfig.PrefabType.TutorialCarousel : VehicleConfig.PrefabType.Tutorial);
        GameObject prefab = vehicleConfig.Load(prefabType);
        _instance = Instantiate(prefab, transform, false);
        _instance.name = prefab.name;

        // Only the Tutorial variant gets its child named "Shadow" switched on, and its instance
        // name has "_Tutorial" replaced by "_Garage".
        if(prefabType == VehicleConfig.PrefabType.Tutorial)
        {
            Transform shadow = _instance.transform.Find("Shadow");
            shadow.gameObject.SetActive(true);
            if (_prefabType == VehicleConfig.PrefabType.Tutorial)
            {
                _instance.name = _instance.name.Replace("_Tutorial", "_Garage");
            }
        }
     
        VehicleColourer vehicleColourer = _instance.GetComponent<VehicleColourer>();
        if (vehicleColourer == null)
            vehicleColourer = _instance.AddComponent<VehicleColourer>();
        VehicleColor color = Utils.ScriptableObjectSingleton<VehicleColourConfig>.Instance.GetColor(_colourName);
        // An unknown colour name throws here, after the instance has already been spawned.
        if (color == null)
        {
            throw new System.InvalidOperationException("Couldn't find colour " + _colourName);
        }
        vehicleColourer.Setup(vehicleConfig, color, true);
    }

    public void PreloadTextures(Camera camera)
    {
        if(_instance == null)
        {
            LoadPrefab();
        }

        _instance.transform.SetParent(null);
        // The model is detached and placed 5 units along the camera's forward axis, so it sits in
        // that camera's view.
        _instance.transform.position = camera.transform.position + camera.transform.forward * 5.0f;
    }

    public void EndPreloading()
    {
        // Reattaches without keeping the world pose and zeroes the local pose, undoing
        // PreloadTextures.
        _instance.transform.SetParent(transform, false);
        _instance.transform.localPosition = Vector3.zero;
        _instance.transform.localRotation = Quaternion.identity;
    }
}
