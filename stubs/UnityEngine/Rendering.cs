// Stand-in for Unity's rendering types (UnityEngine): Renderer, MeshRenderer, Material, Shader, Light, LODGroup, Gizmos,
// GUIStyle. Nothing is drawn; they keep their state. A Material's JSON under Resources fills its public fields.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] _sharedMaterials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }

    public partial class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;
        public Vector2 mainTextureOffset;

        internal Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        // "_Color" is the only property the game sets by name; it is what `color` stands for.
        public void SetColor(string name, Color value)
        {
            if (name != "_Color") throw new NotSupportedException("Material property " + name);
            color = value;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            color = mat.color;
            mainTexture = mat.mainTexture;
            mainTextureScale = mat.mainTextureScale;
            mainTextureOffset = mat.mainTextureOffset;
        }

        public void Lerp(Material start, Material end, float t) => color = Color.Lerp(start.color, end.color, t);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var shader)) _shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        // Lets a Material's JSON name its shader: "shader": "Standard".
        public static implicit operator Shader(string name) => Find(name);
    }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.Soft;
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public class LODGroup : Component
    {
        [NonSerialized] int _forcedLevel = -1;

        public void ForceLOD(int index) => _forcedLevel = index;
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class GUIStyle { }
}
