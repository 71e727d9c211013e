// Engine stand-in: UnityEngine.Material (properties kept by name, shader) and
// UnityEngine.Shader (Find gives one named shader object per name; globals kept by name).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        int m_RenderQueue = -1;

        internal Material() { shader = Shader.Find("Standard"); }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); shader = source.shader; m_RenderQueue = source.m_RenderQueue; }

        internal override void OnCloned(Object original) { CopyPropertiesFromMaterial((Material)original); }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) { return m_Colors.TryGetValue(name, out Color v) ? v : default(Color); }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetVector(string name, Vector4 value) { m_Vectors[name] = value; }
        public Vector4 GetVector(string name) { return m_Vectors.TryGetValue(name, out Vector4 v) ? v : m_Colors.TryGetValue(name, out Color c) ? (Vector4)c : Vector4.zero; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { return m_Textures.TryGetValue(name, out Texture v) ? v : null; }
        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return m_Offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero; }

        /// <summary>The material's override of a shader tag; the shaders' own tags are not known here.</summary>
        public void SetOverrideTag(string tag, string val) { m_Tags[tag] = val; }
        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) { return m_Tags.TryGetValue(tag, out string v) ? v : defaultValue; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Colors = new Dictionary<string, Color>(mat.m_Colors);
            m_Floats = new Dictionary<string, float>(mat.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(mat.m_Offsets);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
        }
    }

    public sealed class Shader : Object
    {
        static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        internal Shader() { }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        /// <summary>The shader of that name; one object per name (the shaders themselves are not written).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name, even one no shader has, gets an object here. Unity's Shader.Find
            // gives null for a name it cannot find, so a lookup that fails in the engine succeeds
            // in this stub.
            if (!s_Shaders.TryGetValue(name, out Shader s) || IsNull(s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
        public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals[name] = value; }
        public static Texture GetGlobalTexture(string name) { return s_Globals.TryGetValue(name, out object v) ? v as Texture : null; }

        internal static void Reset()
        {
            s_Shaders = new Dictionary<string, Shader>();
            s_Globals = new Dictionary<string, object>();
            globalMaximumLOD = int.MaxValue;
        }
    }
}
