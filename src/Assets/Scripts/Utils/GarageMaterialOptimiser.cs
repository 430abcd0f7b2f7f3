/*
 * When a completed quality benchmark scores low, swaps the listed garage materials to cheaper
 * mobile diffuse and legacy specular shaders once at start.
 */
using UnityEngine;

internal class GarageMaterialOptimiser : MonoBehaviour {

    [SerializeField] private Material[] _specularMaterials = null;
    [SerializeField] private Material[] _diffuseMaterials = null;

    private void Start() {
        // Nothing changes if no benchmark has run or the score is 30 or above; a score of 29.5,
        // for example, triggers the swap.
        if (!SingletonBehaviour<QualityManager>.Instance.HasRunBenchmark ||
            SingletonBehaviour<QualityManager>.Instance.BenchmarkScore >= 30f) return;

        var diffuse = Shader.Find("Mobile/Diffuse");
        var specular = Shader.Find("Legacy Shaders/Specular");

        foreach (var material in _specularMaterials) {
            material.shader = specular;
        }
        
        foreach (var material in _diffuseMaterials) {
            material.shader = diffuse;
        }
    }
}
