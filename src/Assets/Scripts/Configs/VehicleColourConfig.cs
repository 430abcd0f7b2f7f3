/*
 * Defines colour sets, colours and colour types as serializable data, plus a singleton that
 * indexes them by name. OnEnable builds the lookups and stamps each colour with its set's name,
 * which PreviewSprite uses to find the preview image. The getters then resolve names through those
 * lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

[System.Serializable]
public class VehicleColorSet
{
    [SerializeField] private string _setName;
    [SerializeField] private List<VehicleColor> _colors;

    public VehicleColorSet(string name)
    {
        _setName = name;
        _colors = new List<VehicleColor>();
    }

    public void AddColor(VehicleColor color)
    {
        _colors.Add(color);
    }

    public List<VehicleColor> Colors
    {
        get { return _colors; }
    }

    public string Name
    {
        get { return _setName; }
    }
}

[System.Serializable]
public class VehicleColor
{
    [SerializeField] private string _colorName;
    [SerializeField] private Material _material;

    public VehicleColor(string name, Material material)
    {
        _colorName = name;
        _material = material;
    }

    /// <summary>
    /// Not serialized; VehicleColourConfig.OnEnable assigns it, and it is null before that.
    /// </summary>
    public string Set { get; set; }

    public string Name
    {
        get { return _colorName; }
    }

    public Material Material
    {
        get { return _material; }
    }

    public Sprite PreviewSprite
    {
        // Loads on each access; colour Red in set Basic resolves
        // VehicleMaterialPreviews/Basic/Red.
        get { return Resources.Load<Sprite>("VehicleMaterialPreviews/" + Set + "/" + Name); }
    }
}

[System.Serializable]
public class VehicleColorType
{
    [SerializeField] private string _name;

    public string Name
    {
        get { return _name; }
    }
}

public class VehicleColourConfig : ScriptableObjectSingleton<VehicleColourConfig>
{
    [SerializeField] private List<VehicleColorSet> _vehicleColorSets;
    [SerializeField] private VehicleColorType[] _vehicleColorTypes;

    [SerializeField]
    Material _lowEndDeviceMaterialWithoutTexture;

    [SerializeField] Material _lowEndDeviceMaterialWithTexture;

    private Dictionary<string, VehicleColor> _vehicleColorLookup = new Dictionary<string, VehicleColor>();
    private Dictionary<string, VehicleColorSet> _vehicleColorSetLookup = new Dictionary<string, VehicleColorSet>();
    private Dictionary<string, VehicleColorType> _vehicleColorTypeLookup = new Dictionary<string, VehicleColorType>();
    
    public Material MaterialWithoutTextureForLowEndDevices => _lowEndDeviceMaterialWithoutTexture;
    public Material MaterialWithTextureForLowEndDevices => _lowEndDeviceMaterialWithTexture;

    /// <summary>
    /// The lookups are cleared first, so re-enabling rebuilds them from the current lists.
    /// </summary>
    private void OnEnable()
    {
        _vehicleColorLookup.Clear();
        _vehicleColorSetLookup.Clear();
        _vehicleColorTypeLookup.Clear();

        // create dictionaries for faster lookup of colors
        foreach (var colorSet in _vehicleColorSets)
        {
            foreach (var vehicleColor in colorSet.Colors)
            {
                // Dictionary.Add throws on a repeated key, so colour names must be unique across
                // all sets, not only within one set.
                _vehicleColorLookup.Add(vehicleColor.Name, vehicleColor);
                vehicleColor.Set = colorSet.Name;
            }

            _vehicleColorSetLookup.Add(colorSet.Name, colorSet);
        }

        // create a dictionary for faster lookup of color types
        foreach (var vehicleColorType in _vehicleColorTypes)
        {
            _vehicleColorTypeLookup.Add(vehicleColorType.Name, vehicleColorType);
        }
    }

    public VehicleColor GetColor(String name)
    {
        // Null or empty names give null, and unknown names also give null through TryGetValue, so
        // no exception is thrown.
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        VehicleColor color;
        _vehicleColorLookup.TryGetValue(name, out color);
        return color;
    }

    public VehicleColorSet GetColorSet(string name)
    {
        // Unlike GetColor, unknown set and type names throw KeyNotFoundException.
        return _vehicleColorSetLookup[name];
    }

    public VehicleColorType GetColorType(string name)
    {
        return _vehicleColorTypeLookup[name];
    }

    public VehicleColor GetRandomColorInSets(string[] sets)
    {
        var availableColors = new List<VehicleColor>();
        foreach (var colorSetName in sets)
        {
            availableColors.AddRange(GetColorSet(colorSetName).Colors);
        }

        // Random.Range with ints excludes the upper bound, so each pooled colour is equally
        // likely. With no colours, index 0 is out of range and indexing throws.
        return availableColors[UnityEngine.Random.Range(0, availableColors.Count)];
    }

    public void AddColorSet(VehicleColorSet colorSet)
    {
        // Replaces any set with the same name. The lookups and the colours' Set names are built
        // only in OnEnable, so they include the new set after the next OnEnable.
        RemoveColorSet(colorSet.Name);
        _vehicleColorSets.Add(colorSet);
    }

    private void RemoveColorSet(string name)
    {
        _vehicleColorSets.RemoveAll((set) => set.Name == name);
    }
}
