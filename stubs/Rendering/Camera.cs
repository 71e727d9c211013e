// Engine stand-in: UnityEngine.Camera, a property holder with the engine's projection maths
// (camera looks along +Z of its transform; screen and viewport z are distances along forward).
// Render and RenderToCubemap draw nothing; the frame's render step sends OnPreCull.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float[] layerCullDistances { get; set; } = new float[32];

        float? m_Aspect;
        public float aspect
        {
            get { return m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        Vector2 TargetSize { get { return targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height); } }
        public Rect pixelRect
        {
            get { Vector2 s = TargetSize; Rect r = rect; return new Rect(r.x * s.x, r.y * s.y, r.width * s.x, r.height * s.y); }
            set { Vector2 s = TargetSize; rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y); }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        /// <summary>The camera rendering now: none, as nothing renders here.</summary>
        public static Camera current { get; internal set; }

        /// <summary>The frame's render step, after LateUpdate: each enabled camera, lowest depth
        /// first, is current while the enabled scripts on its object hear OnPreCull (nothing is
        /// drawn).</summary>
        internal static void RenderAll()
        {
            foreach (Camera c in StandIn.FindAll(typeof(Camera), false).Cast<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray())
            {
                current = c;
                // Only OnPreCull is sent here; Unity also sends OnPreRender and OnPostRender to
                // the camera object's scripts on each frame it renders.
                foreach (MonoBehaviour mb in c.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) Messages.Call(mb, "OnPreCull");
            }
            current = null;
        }

        public void Render() { }
        public bool RenderToCubemap(RenderTexture cubemap) { return RenderToCubemap(cubemap, 63); }
        /// <summary>
        /// faceMask is ignored and nothing is drawn. Any non-null cubemap gives true. Unity renders
        /// only the faces the mask selects.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) { return cubemap != null; }
        /// <summary>
        /// Empty body: Unity makes the camera draw its objects with the replacement shader, but
        /// nothing here stores or uses the shader or tag.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        // ---- projection maths ----
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f)).inverse; }
        }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
        /// <summary>
        /// Rebuilt from the fields on every read. Unity also lets a script assign a custom
        /// projection matrix, and this stub has no setter for one.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float w = orthographicSize * aspect;
                return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
            float w = clip.w == 0f ? 1e-5f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>The point at camera-space depth d on the line through the viewport point.</summary>
        Vector3 ViewportAtDepth(Vector3 v, float d)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float x = v.x * 2f - 1f, y = v.y * 2f - 1f;
            Vector3 n = inv.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 f = inv.MultiplyPoint(new Vector3(x, y, 1f));
            float t = (d + n.z) / (n.z - f.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(n + (f - n) * t);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportAtDepth(position, nearClipPlane);
            return new Ray(origin, ViewportAtDepth(position, farClipPlane) - origin);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
