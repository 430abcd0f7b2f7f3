/*
 * Recolours a vehicle model by pointing every child renderer slot that uses the config's default
 * exterior material at one per-vehicle copy, then changing that copy's shader, texture and
 * properties to match a chosen colour. Setup must run before the other methods: it builds the copy
 * and records every renderer's slots in order, and MakeGhostly later uses that record to restore
 * them after swapping all slots for a translucent ghost material. SetColor either copies the
 * target's properties at once or starts a coroutine that blends toward them each frame, and each
 * call stops the previous blend. When the benchmark score is low, it uses a freshly instantiated
 * low-end material as the target instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

class VehicleColourer : MonoBehaviour
{
    [SerializeField]
    GameObject _shadow;
    
    VehicleConfig _vehicleConfig;
    MeshRenderer[] _recolourableMeshRenderers;
    Material _vehicleMaterial;
    Material _ghostMaterial;
    Material _lowQualityMaterial;
    float _timeToReachTargetMaterial;
    Coroutine _currentCoroutine;

    bool _useLowQualityMaterialIfRequired;

    readonly Dictionary<Material, Material> _sharedMaterialToMaterialLookup = new Dictionary<Material, Material>();
    public VehicleColor CurrentColor { get; private set; }
    readonly List<Material> _originalMaterials = new List<Material>();
    
    public void Setup(VehicleConfig vehicleConfig, VehicleColor currentColor, bool useLowQualityMaterialIfRequired)
    {
        _vehicleConfig = vehicleConfig;
        _useLowQualityMaterialIfRequired = useLowQualityMaterialIfRequired;
        
        // The renderer scan only runs while no copy exists, so a repeat Setup after a successful
        // one only updates the config, the quality flag and the colour.
        if (_vehicleMaterial == null)
        {
            var defaultColoredMaterial = vehicleConfig.DefaultExteriorMaterial;
            foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>(true))
            {
                var materials = meshRenderer.sharedMaterials;
                
                for (int i = 0; i < materials.Length; i++)
                {
                    var material = materials[i];
                    if (material != defaultColoredMaterial)
                    {
                        continue;
                    }
                    
                    if (_vehicleMaterial == null)
                    {
                        // A single instance is shared by every matching slot on every renderer, so
                        // changing this one material recolours the whole vehicle.
                        _vehicleMaterial = Instantiate(material);
                    }
                    materials[i] = _vehicleMaterial;
                }
                
                // Every slot is recorded, matching or not, in renderer-then-slot order; for
                // example, renderers with 2 and 3 slots fill indices 0–1 and 2–4, and MakeGhostly
                // reads them back in the same order.
                _originalMaterials.AddRange(materials);
                meshRenderer.sharedMaterials = materials;
            }
        }
        
        SetColor(currentColor, true);
    }

    public void MakeGhostly(bool change)
    {
        if (_shadow != null)
        {
            if (change)
            {
                // Shrinks the shadow by 10%, and a false call divides by the same factor, so calls
                // must alternate or the scale drifts.
                _shadow.transform.localScale *= 0.9f;
            }
            else
            {
                _shadow.transform.localScale /= 0.9f;
            }
        }

        var shader = Shader.Find("Custom/Ghost");

        if (_ghostMaterial == null)
        {
            // The ghost material is created once and reused by every later call.
            _ghostMaterial = new Material(shader);
        }
        var newMat = _ghostMaterial;
        newMat.SetColor("_Color", new Color(1,1,1,0.5f));

        var count = 0;
        foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            var materials = meshRenderer.sharedMaterials;
            if (change)
            {
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = newMat;
                }
            }
            else
            {
                for (int i = 0; i < materials.Length; i++)
                {
                    // A running index across all renderers, which relies on the same renderers and
                    // slot counts as when Setup recorded them.
                    materials[i] = _originalMaterials[count];
                    ++count;
                }
            }

            meshRenderer.sharedMaterials = materials;
        }
    }
    
    public void SetColor(VehicleColor color, bool instant = false)
    {
        if (color == null)
        {
            Debug.LogWarning("Tried to set vehicle " + name + " to null color");
            return;
        }

        if (_vehicleMaterial == null)
        {
            Debug.LogWarning("Tried to set color in vehicle that we don't have a material for (" + name + ")");
            return;
        }

        var targetColorMaterial = color.Material;

        // The low-end material is used only when the caller opted in and a benchmark has run and
        // scored under 30.
        if (_useLowQualityMaterialIfRequired && QualityManager.Instance.HasRunBenchmark && QualityManager.Instance.BenchmarkScore < 30)
        {
            Material lowQualityMaterial;
            if (targetColorMaterial.mainTexture != null)
            {
                lowQualityMaterial = Instantiate(VehicleColourConfig.Instance.MaterialWithTextureForLowEndDevices);
                lowQualityMaterial.mainTexture = targetColorMaterial.mainTexture;
            }
            else
            {
                lowQualityMaterial = Instantiate(VehicleColourConfig.Instance.MaterialWithoutTextureForLowEndDevices);
                lowQualityMaterial.color = targetColorMaterial.color;
            }
            
            if (_lowQualityMaterial != null)
            {
                // The previous low-end instance is destroyed, so at most one is kept per vehicle.
                Destroy(_lowQualityMaterial);
            }
            targetColorMaterial = _lowQualityMaterial = lowQualityMaterial;
        }
        
        // Lerp blends colour and float values only, so the shader and texture are switched here
        // before any transition starts.
        if (_vehicleMaterial.shader != targetColorMaterial.shader)
        {
            Debug.Log("Changing shader on material to " + targetColorMaterial.shader + " from " + _vehicleMaterial.shader, _vehicleMaterial);
            _vehicleMaterial.shader = targetColorMaterial.shader;
        }

        if (_vehicleMaterial.mainTexture != targetColorMaterial.mainTexture)
        {
            _vehicleMaterial.mainTexture = targetColorMaterial.mainTexture;
            _vehicleMaterial.mainTextureScale = targetColorMaterial.mainTextureScale;
            _vehicleMaterial.mainTextureOffset = targetColorMaterial.mainTextureOffset;
        }

        CurrentColor = color;

        if (_currentCoroutine != null)
        {
            StopCoroutine(_currentCoroutine);
        }
        // A coroutine cannot run on an inactive object, so in that case, or when asked, the
        // properties are copied at once.
        if (instant || !isActiveAndEnabled)
        {
            _vehicleMaterial.CopyPropertiesFromMaterial(targetColorMaterial);
            return;
        }

        _currentCoroutine = StartCoroutine(TransitionToMaterial(targetColorMaterial));
    }

    IEnumerator TransitionToMaterial(Material targetColorMaterial)
    {
        float transitionTime = 3f;
        // The loop never ends by itself and only stops when the next SetColor calls StopCoroutine.
        while (true)
        {
            yield return null;
            // Each frame moves a fraction deltaTime × 3 of the remaining gap; at 60 fps that is
            // 0.05, so the colour approaches the target gradually and never lands on it exactly.
            _vehicleMaterial.Lerp(_vehicleMaterial, targetColorMaterial, Time.deltaTime * transitionTime);
        }
    }
}
