// Stand-in for Unity: sound, particles, renderers, materials, shaders, meshes, sprites, line renderers,
// the camera and immediate-mode labels, as data holders that keep what they are given.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        [System.NonSerialized] float playStart = float.NegativeInfinity;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        /// <summary>True until the clip has run its length, or for ever when looping.</summary>
        public bool isPlaying
        {
            // Time.time is scaled game time, so Time.timeScale stretches or freezes this check,
            // whereas Unity's audio plays on in real time whatever timeScale is.
            get { return clip != null && (loop || Time.time < playStart + clip.length); }
        }

        public void Play() { playStart = Time.time; }
    }

    public class ParticleSystem : Component
    {
        [System.NonSerialized] float playStart = float.NegativeInfinity;
        public float duration { get; set; } = 1f;

        public bool isPlaying { get { return Time.time < playStart + duration; } }

        public void Play() { playStart = Time.time; }
    }

    public sealed class Shader : Object
    {
        internal static readonly HashSet<string> known = new HashSet<string>();
        internal static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The shader of that name if the host registered it, else null.</summary>
        public static Shader Find(string name) { return known.Contains(name) ? new Shader { name = name } : null; }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
                ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
        }

        public Shader shader { get; private set; }
        public Color color { get; set; } = Color.white;
        public void SetFloat(int nameID, float value) { floats[nameID] = value; }
        public float GetFloat(int nameID) { return floats.TryGetValue(nameID, out float v) ? v : 0f; }
    }

    public class Renderer : Component
    {
        Material _shared;
        [System.NonSerialized] internal Material _own;

        public Material sharedMaterial { get { return _shared; } set { _shared = value; _own = null; } }

        /// <summary>Reading it gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (_own == null && _shared != null)
                    _own = new Material(_shared);
                return _own;
            }
            set
            {
                _shared = value;
                _own = null;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public sealed class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Sprite : Object { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public bool useWorldSpace { get; set; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.3f;
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                // Only the first active object with the tag is tried, and its Camera's enabled
                // flag is not checked, so this can give a disabled camera or null where Unity
                // would give another tagged, enabled camera.
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        /// <summary>As an orthographic camera: the screen spans 2 * orthographicSize in height.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = 2 * orthographicSize, w = h * Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width - 0.5f) * w, (position.y / Screen.height - 0.5f) * h, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>Keeps the label until the next frame's OnGUI, for the host to show.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            // The style is ignored: only the rectangle and text are kept, whereas Unity draws the
            // label in that style.
            Engine.guiLabels.Add(new KeyValuePair<Rect, string>(position, text));
        }
    }
}

namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) { Object.Destroy(obj); }
    }
}
