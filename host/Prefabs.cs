// The prefabs that the game loads from Resources, as their prefab files would hold them.
using System;
using System.Linq;
using Assets.Scripts;
using EVP;
using EventSelect;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Each prefab is registered as a function under its Resources path, which builds the object's
/// hierarchy and wires its components.
/// </summary>
static class Prefabs
{
    /// <summary>
    /// One vehicle prefab for each pair of config and PrefabType, at
    /// "Vehicles/&lt;AssetName&gt;_&lt;type&gt;", for example "Vehicles/Car_InGame"; each lambda
    /// captures its own config and type, because foreach variables are fresh in each iteration.
    /// </summary>
    public static void Register()
    {
        foreach (var config in VehicleConfigs.Instance.ConfigList)
            foreach (VehicleConfig.PrefabType type in Enum.GetValues(typeof(VehicleConfig.PrefabType)))
                Resources.RegisterPrefab("Vehicles/" + config.AssetName + "_" + type, () => Vehicle(config, type));
        Resources.RegisterPrefab("Prefabs/Tree", () => Go("Tree", null, typeof(MeshRenderer)));
        Resources.RegisterPrefab("Prefabs/NameTag", () => Wired(Go("NameTag", null, typeof(TextMeshPro), typeof(Nametag), typeof(FaceCamera))));
        Resources.RegisterPrefab("Prefabs/EventInfo", () => Wired(Go("EventInfo", null, typeof(RectTransform), typeof(EventInfo))));
        Resources.RegisterPrefab("Prefabs/VehicleShowOffCameras", () => Director("VehicleShowOffCameras", null, 3, true).gameObject);
        Resources.RegisterPrefab("Prefabs/GarageTutorial", GarageTutorial);
        Resources.RegisterPrefab("Prefabs/TutorialIntro", TutorialIntro);
        Resources.RegisterPrefab("Prefabs/ARManager", () => Wired(Go("ARManager", null, typeof(ARManager))));
    }

    /// <summary>
    /// Wiring is the last step of each builder, so it covers every component and child added before
    /// it.
    /// </summary>
    static GameObject Wired(GameObject root)
    {
        Wire(new[] { root });
        return root;
    }

    /// <summary>
    /// A director with a fixed duration in seconds and, when asked, a child camera named "Camera".
    /// </summary>
    static PlayableDirector Director(string name, Transform parent, double duration, bool withCamera)
    {
        var director = Go(name, parent, typeof(PlayableDirector)).GetComponent<PlayableDirector>();
        director.duration = duration;
        if (withCamera) Go("Camera", director.transform, typeof(Camera));
        return director;
    }

    // A car: its body in the vehicle's default exterior material and its shadow; in a race also its physics, driving,
    // AI and the indicator that marks the human's car.
    static GameObject Vehicle(VehicleConfig config, VehicleConfig.PrefabType type)
    {
        // The root takes the same name as the tail of the resource path it is registered under.
        var root = Go(config.AssetName + "_" + type);
        var body = Go("Body", root.transform, typeof(MeshRenderer), typeof(LODGroup));
        body.GetComponent<MeshRenderer>().sharedMaterials = new[] { config.DefaultExteriorMaterial };
        var shadow = Go("Shadow", root.transform);
        // The shadow starts inactive; VehicleColourer gets it through its private _shadow field.
        shadow.SetActive(false);
        Set(root.AddComponent<VehicleColourer>(), "_shadow", shadow);
        // Only the in-race prefab gets the Vehicle layer, a 1000 mass body, a sphere collider of
        // the game's vehicle radius, driving, audio and AI; the garage and tutorial versions are
        // just body and shadow.
        if (type == VehicleConfig.PrefabType.InGame)
        {
            root.layer = LayerMask.NameToLayer("Vehicle");
            root.AddComponent<Rigidbody>().mass = 1000;
            root.AddComponent<SphereCollider>().radius = global::Vehicle.GlobalRadius;
            root.AddComponent<VehicleController>();
            root.AddComponent<VehicleAudio>();
            root.AddComponent<FmodVehicleAudio>();
            var vehicle = root.AddComponent<global::Vehicle>();
            root.AddComponent<VehicleAI>();
            var indicator = Go("HumanIndicator", root.transform, typeof(HumanPlayerWorldSpaceIndicator));
            Go("Acceleration", indicator.transform, typeof(HumanPlayerAccelerationIndicator));
            // The human indicator, with its acceleration child, is handed to Vehicle, which
            // decides when it shows.
            Set(vehicle, "_humanIndicator", indicator);
        }
        return Wired(root);
    }

    static GameObject GarageTutorial()
    {
        var root = Go("GarageTutorial", null, typeof(GarageTutorial));
        // The garage tutorial's director runs 3 seconds and has its own camera.
        Set(root.GetComponent<GarageTutorial>(), "_playableDirector", Director("Cameras", root.transform, 3, true));
        return Wired(root);
    }

    // The first race's intro: the AI cars shown off, the welcome, the player's car shown off, then over to the race
    // camera; a trigger zone on the track hides the tutorial text.
    static GameObject TutorialIntro()
    {
        var root = Go("TutorialIntro", null, typeof(TutorialIntro));
        var intro = root.GetComponent<TutorialIntro>();
        var tutorial = TutorialConfig.Instance;
        var sequence = Director("IntroSequence", root.transform, 5, true);
        sequence.AddOutput("AI Vehicles");
        // Zip pairs each tutorial vehicle with the colour at the same index and stops at the end
        // of the shorter list.
        foreach (var (name, colour) in tutorial.TutorialVehicles.Zip(tutorial.TutorialColours))
            Loader(sequence.transform, name, colour, VehicleConfig.PrefabType.TutorialCarousel);
        Set(intro, "_introSequenceDirector", sequence);
        Set(intro, "_transitionToPlayerVehicleDirector", Director("TransitionToPlayerVehicle", root.transform, 2, true));
        // Goes through Resources.Load to the VehicleShowOffCameras prefab registered above.
        Set(intro, "_vehicleShowOffCamerasDirectorPrefab", Resources.Load<GameObject>("Prefabs/VehicleShowOffCameras").GetComponent<PlayableDirector>());
        var playerVehicle = VehicleConfigs.Instance.GetVehicleConfig(tutorial.TutorialVehicleAssetName);
        Set(intro, "_highQualityPlayerVehicle", Loader(root.transform, playerVehicle.AssetName, playerVehicle.DefaultExteriorColorName, VehicleConfig.PrefabType.Tutorial).gameObject);
        var text = Go("TutorialText", root.transform, typeof(RectTransform), typeof(Animator));
        Go("Text", text.transform, typeof(TextMeshProUGUI), typeof(I2.Loc.Localize)).GetComponent<I2.Loc.Localize>().Term = "Hold to accelerate";
        Set(intro, "_tutorialText", text);
        var zone = Go("HideText", root.transform, typeof(BoxCollider), typeof(TutorialTextDisabler));
        // The oval built by Scenes.Track passes through (60, 0, 0) at its seventh control point,
        // so this 20 by 4 by 20 trigger box sits across the track there, spanning x 50 to 70.
        zone.transform.position = new Vector3(60, 0, 0);
        zone.GetComponent<BoxCollider>().isTrigger = true;
        zone.GetComponent<BoxCollider>().size = new Vector3(20, 4, 20);
        Set(zone.GetComponent<TutorialTextDisabler>(), "_text", text.GetComponent<Animator>());
        return Wired(root);
    }

    /// <summary>
    /// A loader object named after the vehicle, holding the asset name, colour and prefab type in
    /// private fields, plus one wheel spinner turning its own transform at 360.
    /// </summary>
    static TutorialVehicleLoader Loader(Transform parent, string vehicle, string colour, VehicleConfig.PrefabType type)
    {
        var loader = Add<TutorialVehicleLoader>(parent, vehicle);
        Set(loader, "_vehicleAssetName", vehicle);
        Set(loader, "_colourName", colour);
        Set(loader, "_prefabType", type);
        var wheel = Go("Wheel", loader.transform, typeof(TutorialVehicleWheelSpinner));
        // Set returns the component it was given, so both fields of the spinner are set in one
        // chain.
        Set(Set(wheel.GetComponent<TutorialVehicleWheelSpinner>(), "_wheels", new[] { wheel.transform }), "_wheelSpeed", 360f);
        return loader;
    }
}
