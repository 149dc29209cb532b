// Stand-in for UnityEngine (Unity engine core): plain 2D physics — Rigidbody2D integration, circle/box
// overlap tests, trigger enter/exit and collision-enter messages (no collision response), queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => EngineHost.NameToLayer(layerName);
    }

    public sealed class Rigidbody2D : Component
    {
        Vector2 _force;
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float mass { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        /// <summary>
        /// Continuous has no effect in this stub. Bodies move the whole step first and overlap is
        /// tested only at the new positions, so a fast body can pass through a thin collider, which
        /// Unity's continuous mode prevents.
        /// </summary>
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        public Vector2 position
        {
            get => transform.position;
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) linearVelocity += force / Math.Max(mass, 1e-4f);
            else _force += force;
        }

        internal void Integrate(float dt)
        {
            if (bodyType == RigidbodyType2D.Static) { _force = Vector2.zero; return; }
            var v = linearVelocity; float av = angularVelocity;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                var g = Physics2D.gravity;
                float m = Math.Max(mass, 1e-4f);
                v = new Vector2(v.x + (g.x * gravityScale + _force.x / m) * dt, v.y + (g.y * gravityScale + _force.y / m) * dt);
                v = v * (1f / (1f + dt * linearDamping));
                av *= 1f / (1f + dt * angularDamping);
            }
            _force = Vector2.zero;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
            if (freezeRotation) av = 0f;
            linearVelocity = v; angularVelocity = av;
            Vector2 p = position + v * dt;
            position = p;
            if (av != 0f) transform.rotation = transform.rotation * Quaternion.Euler(0f, 0f, av * dt);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        /// <summary>
        /// offset has no setter in this stub and stays at zero, while Unity lets it be set.
        /// </summary>
        public Vector2 offset { get; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);
        internal Vector2 Center => transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
        internal Vector2 Scale { get { var s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
    }
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { var s = Scale; return radius * Math.Max(s.x, s.y); } }
    }
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        /// <summary>
        /// Boxes are treated as axis-aligned in world space here and ignore the transform's
        /// rotation, while Unity's BoxCollider2D turns with its transform.
        /// </summary>
        internal Vector2 Half { get { var s = Scale; return new Vector2(size.x * s.x * 0.5f, size.y * s.y * 0.5f); } }
    }

    public struct ContactPoint2D
    {
        internal Vector2 _normal;
        public Vector2 normal => _normal;
    }

    public class Collision2D
    {
        internal Collider2D _collider; internal ContactPoint2D[] _contacts;
        public GameObject gameObject => _collider.gameObject;
        public ContactPoint2D[] contacts => _contacts;
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        static readonly HashSet<(int, int)> s_ignored = new HashSet<(int, int)>();
        static readonly bool[,] s_layerIgnore = new bool[32, 32];
        static readonly Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)> s_contacts = new Dictionary<(int, int), (Collider2D, Collider2D, bool)>();

        static (int, int) Key(Collider2D a, Collider2D b) => a._id < b._id ? (a._id, b._id) : (b._id, a._id);
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) return;
            if (ignore) s_ignored.Add(Key(collider1, collider2)); else s_ignored.Remove(Key(collider1, collider2));
        }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            s_layerIgnore[layer1, layer2] = s_layerIgnore[layer2, layer1] = ignore;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -5)
        {
            var r = new List<Collider2D>();
            foreach (var c in Colliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && CircleHits(point, radius, c)) r.Add(c);
            return r.ToArray();
        }
        static bool CircleHits(Vector2 p, float radius, Collider2D c)
        {
            if (c is CircleCollider2D cc) return (c.Center - p).sqrMagnitude <= Sq(radius + cc.WorldRadius);
            var b = (BoxCollider2D)c; Vector2 ctr = b.Center, h = b.Half;
            var q = new Vector2(Mathf.Clamp(p.x, ctr.x - h.x, ctr.x + h.x), Mathf.Clamp(p.y, ctr.y - h.y, ctr.y + h.y));
            return (p - q).sqrMagnitude <= radius * radius;
        }
        static float Sq(float x) => x * x;

        static List<Collider2D> Colliders()
        {
            var l = new List<Collider2D>();
            foreach (var c in Engine.FindAll<Collider2D>(false, false))
            {
                if (!c.enabled || !(c is CircleCollider2D || c is BoxCollider2D)) continue;
                var rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                l.Add(c);
            }
            return l;
        }

        // Overlap test; normal points from b towards a.
        static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal)
        {
            normal = Vector2.up;
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                var d = a.Center - b.Center;
                if (d.sqrMagnitude > Sq(ca.WorldRadius + cb.WorldRadius)) return false;
                if (d.sqrMagnitude > 1e-10f) normal = d.normalized;
                return true;
            }
            if (a is BoxCollider2D && b is CircleCollider2D) { bool hit = Overlap(b, a, out var n); normal = -n; return hit; }
            if (a is CircleCollider2D c && b is BoxCollider2D box)
            {
                Vector2 p = c.Center, ctr = box.Center, h = box.Half;
                var q = new Vector2(Mathf.Clamp(p.x, ctr.x - h.x, ctr.x + h.x), Mathf.Clamp(p.y, ctr.y - h.y, ctr.y + h.y));
                var d = p - q;
                if (d.sqrMagnitude > Sq(c.WorldRadius)) return false;
                if (d.sqrMagnitude > 1e-10f) normal = d.normalized;
                else normal = BoxAxis(p - ctr, h);
                return true;
            }
            var ba = (BoxCollider2D)a; var bb = (BoxCollider2D)b;
            Vector2 dd = ba.Center - bb.Center, ha = ba.Half, hb = bb.Half;
            float ox = ha.x + hb.x - Math.Abs(dd.x), oy = ha.y + hb.y - Math.Abs(dd.y);
            if (ox < 0f || oy < 0f) return false;
            normal = ox < oy ? new Vector2(dd.x < 0 ? -1f : 1f, 0f) : new Vector2(0f, dd.y < 0 ? -1f : 1f);
            return true;
        }
        static Vector2 BoxAxis(Vector2 d, Vector2 h) =>
            h.x - Math.Abs(d.x) < h.y - Math.Abs(d.y) ? new Vector2(d.x < 0 ? -1f : 1f, 0f) : new Vector2(0f, d.y < 0 ? -1f : 1f);

        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.FindAll<Rigidbody2D>(false, false)) if (rb.simulated) rb.Integrate(dt);
            var cols = Colliders();
            var rbs = cols.ConvertAll(c => c.attachedRigidbody);
            var seen = new HashSet<(int, int)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    Rigidbody2D ra = rbs[i], rb = rbs[j];
                    if (ra is null && rb is null) continue;
                    if (!(ra is null) && (object)ra == rb) continue;
                    var key = Key(a, b);
                    if (s_ignored.Contains(key) || s_layerIgnore[a.gameObject.layer & 31, b.gameObject.layer & 31]) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !IsDynamic(ra) && !IsDynamic(rb)) continue;
                    if (!Overlap(a, b, out var n)) continue;
                    seen.Add(key);
                    // A pair that is already in contact sends nothing more, so OnTriggerStay2D and
                    // OnCollisionStay2D never arrive here, while Unity sends them every step.
                    if (s_contacts.ContainsKey(key)) continue;
                    s_contacts[key] = (a, b, trigger);
                    if (trigger) { Send(a, b, m => m.OnTriggerEnter2D, b); Send(b, a, m => m.OnTriggerEnter2D, a); }
                    else
                    {
                        Send(a, b, m => m.OnCollisionEnter2D, Hit(b, n));
                        Send(b, a, m => m.OnCollisionEnter2D, Hit(a, -n));
                    }
                }
            foreach (var kv in new List<KeyValuePair<(int, int), (Collider2D a, Collider2D b, bool trigger)>>(s_contacts))
            {
                if (seen.Contains(kv.Key)) continue;
                s_contacts.Remove(kv.Key);
                var (a, b, trig) = kv.Value;
                // A non-trigger contact that ends sends nothing in this stub, while Unity sends
                // OnCollisionExit2D.
                if (!trig) continue;
                if (!a._destroyed) Send(a, b, m => m.OnTriggerExit2D, b);
                if (!b._destroyed) Send(b, a, m => m.OnTriggerExit2D, a);
            }
        }
        static bool IsDynamic(Rigidbody2D rb) => !(rb is null) && rb.bodyType == RigidbodyType2D.Dynamic;
        static Collision2D Hit(Collider2D other, Vector2 normal) => new Collision2D
        {
            _collider = other,
            _contacts = new[] { new ContactPoint2D { _normal = normal } },
        };
        // Message to the collider's GameObject and, if different, its rigidbody's GameObject.
        static void Send(Collider2D self, Collider2D other, Func<Engine.Msgs, System.Reflection.MethodInfo> pick, object arg)
        {
            if (self._destroyed || other._destroyed) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (!(rb is null) && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed) { var m = pick(c._msgs); if (m != null) Engine.Call(c, m, arg); }
        }

        internal static void Forget(Component c)
        {
            if (!(c is Collider2D)) return;
            foreach (var k in new List<(int, int)>(s_contacts.Keys))
                if (k.Item1 == c._id || k.Item2 == c._id) s_contacts.Remove(k);
        }
        internal static void Reset()
        {
            gravity = new Vector2(0f, -9.81f);
            s_ignored.Clear(); s_contacts.Clear();
            Array.Clear(s_layerIgnore, 0, s_layerIgnore.Length);
        }
    }
}
