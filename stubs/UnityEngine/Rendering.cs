// Stand-in for the Unity engine's renderer (a device; nothing is drawn): sprites, textures and
// materials are blank placeholders, renderers and canvases keep what the scripts set, and 2D
// colliders answer Physics2D's point queries so the pointer finds what lies under it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 1, height = 1;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out var v) ? (float)v : 0; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return properties.TryGetValue(name, out var v) ? (Color)v : Color.white; }
        public void SetInt(string name, int value) { properties[name] = value; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        public int sortingLayerID;
        public int sortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        /// <summary>As in Unity, reading gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (m_Material != null && !m_Material.name.EndsWith("(Instance)"))
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                return m_Material ?? (m_Material = new Material((Shader)null) { name = "Default (Instance)" });
            }
            set { m_Material = value; }
        }

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public SpriteDrawMode drawMode;
        public Vector2 size = Vector2.one;
        public SpriteMaskInteraction maskInteraction;
    }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite;
        public float alphaCutoff = 0.2f;
        public bool isCustomRangeActive;
        public int frontSortingLayerID, backSortingLayerID;
        public int frontSortingOrder, backSortingOrder;
    }

    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }

        public static string IDToName(int id) { return id >= 0 && id < names.Count ? names[id] : ""; }

        public static int GetLayerValueFromID(int id) { return id; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float scaleFactor = 1;
        public float planeDistance = 100;
        public bool overrideSorting;
        public int sortingOrder;
        public int sortingLayerID;

        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas p) c = p;
                return c;
            }
        }

        public bool isRootCanvas { get { return rootCanvas == this; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        internal virtual bool OverlapPoint(Vector2 p) { return false; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override bool OverlapPoint(Vector2 p)
        {
            var local = (Vector2)transform.InverseTransformPoint(p) - offset;
            return Mathf.Abs(local.x) <= size.x / 2 && Mathf.Abs(local.y) <= size.y / 2;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool OverlapPoint(Vector2 p)
        {
            return ((Vector2)transform.InverseTransformPoint(p) - offset).magnitude <= radius;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>With a zero direction, every enabled collider under the point, nearest to the camera (lowest z) first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(origin))
                .OrderBy(c => c.transform.position.z)
                .Select(c => new RaycastHit2D { collider = c, point = origin }).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return RaycastAll(origin, direction, distance).FirstOrDefault();
        }

        public static Collider2D OverlapPoint(Vector2 point) { return RaycastAll(point, Vector2.zero).FirstOrDefault().collider; }
    }
}
