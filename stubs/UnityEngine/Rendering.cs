// Stand-in for UnityEngine's renderers, Material, Projector, Terrain and Rigidbody: they keep the
// state the game sets and reads back, and draw nothing. Rigidbody only moves its transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // The renderer that made this copy through Renderer.material; null for a shared material.
        internal Renderer owner;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        // Stand-in only: the data layer makes blank materials this way.
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            renderQueue = source.renderQueue;
            mainTextureScale = source.mainTextureScale;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public int renderQueue { get; set; } = 2000;
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

        // An unset colour reads as white, the usual shader default.
        public Color GetColor(string name)
        {
            Color c;
            return colors.TryGetValue(name, out c) ? c : Color.white;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 v;
            return vectors.TryGetValue(name, out v) ? v : default(Vector4);
        }

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }

        public bool SetPass(int pass)
        {
            return true;
        }
    }

    public class Renderer : Component
    {
        Material current;

        public bool enabled { get; set; } = true;

        // Each renderer works on its own copy, made on first read (also after a clone or an
        // assignment of a shared material), so changing it never touches other renderers.
        public Material material
        {
            get
            {
                if (current == null)
                {
                    current = new Material();
                    current.owner = this;
                }
                else if (current.owner != this)
                {
                    current = new Material(current);
                    current.owner = this;
                }
                return current;
            }
            set { current = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int numPositions
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, System.Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= positions.Length)
            {
                System.Array.Resize(ref positions, index + 1);
            }
            positions[index] = position;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class Projector : Behaviour
    {
    }

    public class Terrain : Behaviour
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }
    }
}
