// Stand-in for UnityEngine (Unity engine core): Rect, Bounds.
namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    public struct Bounds
    {
        public Vector3 center;
        Vector3 _size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; _size = size; }
        /// <summary>
        /// Size is read-only here; Unity's Bounds also lets size be set.
        /// </summary>
        public Vector3 size => _size;
        public Vector3 min => center - _size / 2f;
        public Vector3 max => center + _size / 2f;
        public override string ToString() => $"Center: {center}, Extents: {_size / 2f}";
    }
}
