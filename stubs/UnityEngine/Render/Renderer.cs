// Stand-in for UnityEngine (Unity engine core, rendering): Renderer, SpriteRenderer, MeshRenderer,
// LineRenderer, TrailRenderer (state only; SpriteRenderer computes real world bounds).
namespace UnityEngine
{
    public class Renderer : Component
    {
        MaterialPropertyBlock _block; // replaced, never edited in place, so clones don't share edits
        string _layerName = "Default";

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => sortingLayerID == 0 ? "Default" : _layerName;
            // A name other than "Default" is only stored and leaves sortingLayerID as it was,
            // whereas Unity sets the ID of the named layer.
            set { _layerName = value; if (value == "Default") sortingLayerID = 0; }
        }
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Returns and sets the shared material itself, whereas Unity's material getter gives this
        /// renderer its own copy of the shared material on first access.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = new MaterialPropertyBlock();
            _block.CopyFrom(properties);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }

        // World AABB of the sprite's rect placed by the transform (position, rotation, lossy scale).
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                Vector3 lo = b.min, hi = b.max;
                if (flipX) { float t = lo.x; lo.x = -hi.x; hi.x = -t; }
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0f), max = new Vector3(float.MinValue, float.MinValue, 0f);
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, 0f));
                    min = new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), p.z);
                    max = new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), p.z);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount
        {
            get => _positions.Length;
            set { var p = new Vector3[System.Math.Max(0, value)]; System.Array.Copy(_positions, p, System.Math.Min(p.Length, _positions.Length)); _positions = p; }
        }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void Clear() { }
    }
}
