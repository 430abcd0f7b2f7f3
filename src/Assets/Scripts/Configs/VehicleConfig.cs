using System;
using Assets.Scripts;
using I2.Loc;
using UnityEngine;

[Serializable]
class VehicleConfig
{
    public enum PrefabType
    {
        Garage,
        Tutorial,
        TutorialCarousel,
        InGame
    }

    [Serializable]
    public class VehicleStatValue
    {
        [SerializeField] string _name;
        [SerializeField] int _value;

        public string Name => _name;
        public int Value => _value;
    }

    [SerializeField] string _assetName;
    [SerializeField] LocalizedString _name;
    [SerializeField] LocalizedString _subName;
    [SerializeField] Sprite _nameIcon;
    [SerializeField] string _upc;
    [SerializeField] int _currencyCost;
    [SerializeField] bool _canBePurchased = true;
    [SerializeField] bool _canBeUnlockedByInstallingShellApp;
    [SerializeField] string _defaultExteriorColor;
    [SerializeField] string[] _supportedColorSets;
    [SerializeField] VehicleStatValue[] _stats;
    [SerializeField] AISteeringConfig _aiSteeringConfig;

    public string AssetName => _assetName;

    public string Name => _name.ToString();

    public string SubName => _subName.ToString();

    public string FullName => (Name + " " + SubName).Trim();

    public Sprite NameIcon => _nameIcon;

    public string UPC => _upc;

    public int CurrencyCost => _currencyCost;

    public bool CanBePurchased => _canBePurchased;

    public bool CanBeUnlockedByInstallingShellApp => _canBeUnlockedByInstallingShellApp;

    public string DefaultExteriorColorName => _defaultExteriorColor;

    public VehicleColor DefaultExteriorColor => VehicleColourConfig.Instance.GetColor(_defaultExteriorColor);

    public Material DefaultExteriorMaterial => DefaultExteriorColor.Material;

    public string[] SupportedColorSets => _supportedColorSets;

    public VehicleStatValue[] Stats => _stats;

    public AISteeringConfig AISteeringConfig => _aiSteeringConfig;

    public GameObject Load(PrefabType prefabType)
    {
        return Resources.Load<GameObject>("Vehicles/" + AssetName + "_" + prefabType);
    }

    public override string ToString()
    {
        return AssetName;
    }
}
