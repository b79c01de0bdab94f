// Stand-in for Unity's physics, rendering and asset types (UnityEngine, UnityEngine.Rendering).
// Physics answers overlap queries by object position; rendering, particles and shaders do nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }

    /// <summary>
    /// OverlapSphere tests only the distance to each collider's transform position, so a large
    /// collider whose centre lies outside the radius is missed; Unity tests the collider's shape
    /// instead.
    /// </summary>
    public static class Physics
    {
        /// <summary>The colliders whose object lies within the radius, on a layer of the mask.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                            && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                            && Vector3.Distance(c.transform.position, position) <= radius)
                .ToArray();
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, while Unity's Shader.Find returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        /// <summary>
        /// The shader argument is dropped, so the material keeps no shader, unlike Unity, where the
        /// material uses the shader passed in.
        /// </summary>
        public Material(Shader shader) { }
    }

    public class Texture : Object { }
    public enum TextureFormat { RGBA32, ARGB32, RGB24 }
    public class Texture2D : Texture
    {
        private readonly Color[] m_pixels;
        public readonly int width, height;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            m_pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color c) => m_pixels[y * width + x] = c;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public class Font : Object { }

    public class Mesh : Object { public Bounds bounds; }
    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class SpriteRenderer : Renderer { public Sprite sprite; }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace, loop;
        public float widthMultiplier;
        public int numCornerVertices;
        public Color startColor, endColor;
        public int positionCount;
        public Vector3[] positions = new Vector3[0];
        public void SetPositions(Vector3[] p) => positions = (Vector3[])p.Clone();
    }

    public struct LOD { public Renderer[] renderers; }
    public class LODGroup : Component
    {
        public LOD[] lods = new LOD[0];
        public LOD[] GetLODs() => lods;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystem : Component
    {
        public bool isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }
}
