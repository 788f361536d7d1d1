// Stand-in for the Unity engine's renderer (a device; nothing is drawn): sprites and materials are
// blank placeholders, renderers and canvases keep what the scripts set, and 2D colliders answer
// Physics2D's point queries so the pointer finds what lies under it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Vector2 mainTextureOffset;

        public Material() { }
        public Material(Material source) { mainTextureOffset = source.mainTextureOffset; }
    }

    public sealed class Sprite : Object
    {
        /// <summary>A blank placeholder one unit across.</summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(1, 1, 0)); } }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        public int sortingLayerID;
        public int sortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>As in Unity, reading gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (m_Material != null && !m_Material.name.EndsWith("(Instance)"))
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                return m_Material ?? (m_Material = new Material { name = "Default (Instance)" });
            }
            set { m_Material = value; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite;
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
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;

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

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>With a zero direction, every enabled collider under the point, nearest to the camera (lowest z) first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(origin))
                .OrderBy(c => c.transform.position.z)
                .Select(c => new RaycastHit2D { collider = c }).ToArray();
        }
    }
}
