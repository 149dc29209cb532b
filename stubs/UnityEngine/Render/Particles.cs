// Stand-in for UnityEngine (Unity engine core, ParticleSystem module): ParticleSystem with its
// modules, MinMaxCurve, MinMaxGradient, Burst, ParticleSystemRenderer and the enums (state only,
// nothing is simulated). The modules are struct views that write through to their ParticleSystem,
// so `var main = ps.main; main.maxParticles = 300;` changes the system.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Cone, Circle }
    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // Module state lives here (plain fields, so an Instantiate'd copy gets its own).
        ParticleSystemSimulationSpace _space;
        MinMaxCurve _lifetime = 5f, _speed = 5f, _size = 1f, _gravity = 0f, _rate = 10f, _sizeCurve = 1f;
        int _maxParticles = 1000;
        /// <summary>
        /// The system counts as playing from creation whatever playOnAwake holds, while Unity
        /// starts one on awake only when playOnAwake is set.
        /// </summary>
        bool _playOnAwake = true, _emission = true, _colorEnabled, _sizeEnabled, _playing = true;
        ParticleSystemShapeType _shape = ParticleSystemShapeType.Cone;
        float _radius = 1f;
        MinMaxGradient _colorOverLifetime;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public bool isPlaying => _playing;

        public void Play() => _playing = true;
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // Both arguments are ignored: child systems keep their state and isPlaying turns false
            // at once, whereas Unity stops the children when withChildren is true and keeps
            // isPlaying true until the emitted particles die out under StopEmitting.
            _playing = false;
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public ParticleSystemSimulationSpace simulationSpace { get => _ps._space; set => _ps._space = value; }
            public MinMaxCurve startLifetime { get => _ps._lifetime; set => _ps._lifetime = value; }
            public MinMaxCurve startSpeed { get => _ps._speed; set => _ps._speed = value; }
            public MinMaxCurve startSize { get => _ps._size; set => _ps._size = value; }
            public MinMaxCurve gravityModifier { get => _ps._gravity; set => _ps._gravity = value; }
            public int maxParticles { get => _ps._maxParticles; set => _ps._maxParticles = value; }
            public bool playOnAwake { get => _ps._playOnAwake; set => _ps._playOnAwake = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._emission; set => _ps._emission = value; }
            public MinMaxCurve rateOverTime { get => _ps._rate; set => _ps._rate = value; }
            /// <summary>
            /// The bursts are dropped here; Unity stores them on the emission module.
            /// </summary>
            public void SetBursts(Burst[] bursts) { }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }
            public ParticleSystemShapeType shapeType { get => _ps._shape; set => _ps._shape = value; }
            public float radius { get => _ps._radius; set => _ps._radius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._colorEnabled; set => _ps._colorEnabled = value; }
            public MinMaxGradient color { get => _ps._colorOverLifetime; set => _ps._colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._sizeEnabled; set => _ps._sizeEnabled = value; }
            public MinMaxCurve size { get => _ps._sizeCurve; set => _ps._sizeCurve = value; }
        }

        /// <summary>
        /// Every constructor and conversion discards its arguments, so a curve read back from a
        /// module holds no constant, range or curve, unlike Unity's MinMaxCurve, which keeps them.
        /// </summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { }
            public MinMaxCurve(float min, float max) { }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            /// <summary>
            /// The gradient is not kept, unlike Unity's MinMaxGradient.
            /// </summary>
            public MinMaxGradient(Gradient gradient) { }
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public Burst(float _time, short _count) { }
        }
    }
}
