using UnityEngine;

/// <summary>
/// Burning ball visuals. While Burning (or Hot), the ball sprite is hidden
/// and a child flame SpriteRenderer plays over it; embers trail from a child
/// particle system. The ball returns as soon as neither state is set.
/// </summary>
public class FireBall : MonoBehaviour
{
    const float FrameRate = 14f; // sprites' authored pace
    const float ArtBallPx = 25f; // Fireball ball diameter in its art pixels
    const float HotArtBallPx = 39f; // HotBall ball diameter in its art pixels

    static Sprite[] _ballFrames;
    static Sprite[] _netFrames;
    static Sprite[] _hotFrames;
    static Sprite[] _smokeFrames;
    static Material _emberMaterial;

    SpriteRenderer _ballSR;
    SpriteRenderer _flameSR;
    ParticleSystem _embers;
    bool _hidBall;

    public bool Burning { get; set; }
    public bool Hot { get; set; } // glowing not lit — Hot art + a smoke trail

    Vector2 _dir = Vector2.right;

    void Awake()
    {
        _ballSR = GetComponent<SpriteRenderer>();
        if (_ballFrames == null)
            _ballFrames = Resources.LoadAll<Sprite>("Sprites/FX/Fireball");
        if (_netFrames == null)
            _netFrames = Resources.LoadAll<Sprite>("Sprites/FX/NetFire");
        if (_hotFrames == null)
            _hotFrames = Resources.LoadAll<Sprite>("Sprites/FX/HotBall");
        if (_smokeFrames == null)
            _smokeFrames = Resources.LoadAll<Sprite>("Sprites/FX/Smoke");
        // LoadAll order is undefined — frames must animate IN ORDER
        foreach (Sprite[] f in new[] { _ballFrames, _netFrames, _hotFrames, _smokeFrames })
            System.Array.Sort(f, (a, b) => string.CompareOrdinal(a.name, b.name));

        var flameGO = new GameObject("Fireball");
        flameGO.transform.SetParent(transform, false);
        _flameSR = flameGO.AddComponent<SpriteRenderer>();
        _flameSR.enabled = false;

        // Embers: emission toggles with Burning each frame
        _embers = CreateEmbers(transform, true);
        _lastPos = transform.position;
    }

    Vector2 _lastPos;
    float _smokeDist;
    Vector2 _smokeLast;

    void LateUpdate()
    {
        // Travel direction — ignore tiny jitter frames; 50% smoothing damps
        // micro wobble without lagging real direction changes more than a frame
        Vector2 pos = transform.position;
        Vector2 step = pos - _lastPos;
        _lastPos = pos;
        if (step.sqrMagnitude > 1e-6f)
            _dir = Vector2.Lerp(_dir, step.normalized, 0.5f).normalized;

        // Burning takes precedence over Hot. An empty frame set turns its look off, so the modulo
        // below never divides by zero.
        bool burning = Burning && _ballFrames.Length > 0;
        bool hot = !Burning && Hot && _hotFrames.Length > 0;

        // Embers toggle with the state
        var em = _embers.emission;
        // This follows Burning itself, not the local flag, so embers still emit when the Fireball
        // frames are missing.
        em.enabled = Burning;

        // Glowing ball trails cooling smoke
        if (hot) LeaveSmoke(pos);
        else _smokeDist = 0f;

        if (burning || hot)
        {
            // _hidBall records that this component hid the sprite, so only a sprite it hid is ever
            // re-enabled.
            if (_ballSR != null && _ballSR.enabled)
            {
                _ballSR.enabled = false;
                _hidBall = true;
            }

            _flameSR.enabled = true;
            var frames = burning ? _ballFrames : _hotFrames;
            // Frames advance at 14 per second and wrap. At Time.time 2.5 with 8 frames, 35 % 8
            // gives frame 3.
            _flameSR.sprite = frames[(int)(Time.time * FrameRate) % frames.Length];
            if (_ballSR != null)
            {
                _flameSR.sortingLayerID = _ballSR.sortingLayerID;
                _flameSR.sortingOrder = _ballSR.sortingOrder;

                var er = _embers.GetComponent<ParticleSystemRenderer>(); // emits just behind
                er.sortingLayerID = _ballSR.sortingLayerID;
                er.sortingOrder = _ballSR.sortingOrder - 1;
            }

            var ft = _flameSR.transform;
            // Burning flame trails the travel direction; the Hot glow has
            // no direction, so it stays upright
            ft.rotation = burning
                ? Quaternion.Euler(0, 0, Mathf.Atan2(_dir.y, _dir.x) * Mathf.Rad2Deg)
                : Quaternion.identity;

            // Size to the BALL
            float artPx = burning ? ArtBallPx : HotArtBallPx;
            // This scales the sprite's drawn ball to the real ball. With a 0.3 diameter, 25 px and
            // 100 px per unit, the art ball is 0.25 units, so want is 1.2.
            float want = BallDiameter() / (artPx / _flameSR.sprite.pixelsPerUnit);

            // Divide out the ball's own scale (carrier shots are scaled)
            var ls = transform.lossyScale;
            // The flame is a child, so the parent's scale would multiply in. A lossy x scale of 2
            // turns 1.2 into 0.6. The Max guards a zero scale.
            ft.localScale = new Vector3(want / Mathf.Max(0.0001f, ls.x),
                                        want / Mathf.Max(0.0001f, ls.y), 1f);
        }
        else if (_flameSR.enabled)
        {
            _flameSR.enabled = false;
            if (_hidBall && _ballSR != null)
                _ballSR.enabled = true;
            _hidBall = false;
            // embers turn off above — instance already exists, reused forever
        }
    }

    void OnDisable()
    {
        // Return the ball so the carrier doesn't go invisible
        if (_hidBall && _ballSR != null)
            _ballSR.enabled = true;
        _hidBall = false;
    }

    // Puffs at a fixed interval along the trail — constant visual density at
    // any speed
    const float PuffSpacing = 0.3f;        // world units between puffs
    const float PuffLife = 0.65f;          // seconds per puff
    const float PuffSize = 1.7f;           // × ball diameter

    void LeaveSmoke(Vector2 pos)
    {
        if (_smokeFrames.Length == 0) return;

        // The first call only anchors the trail. The tiny value is a marker, not travel.
        if (_smokeDist <= 0f)
        {
            _smokeLast = pos;
            _smokeDist = 0.0001f; // non-zero marks "trail started"
            return;
        }

        // Puffs due this frame are spread along this frame's step segment
        _smokeDist += Vector2.Distance(pos, _smokeLast);
        Vector2 prev = _smokeLast;
        float seg = Vector2.Distance(pos, prev);
        _smokeLast = pos;
        // The leftover distance says how far behind pos the due puff lies. With 0.05 carried and a
        // 0.6 step, puffs land 0.35 and 0.05 back from pos.
        while (_smokeDist >= PuffSpacing && seg > 1e-5f)
        {
            _smokeDist -= PuffSpacing;
            float t = Mathf.Clamp01(_smokeDist / seg);
            SmokePuff.Spawn(Vector2.Lerp(pos, prev, t), BallDiameter() * PuffSize, _ballSR);
        }
    }

    // World diameter of the basketball — sprite's own bounds, so it tracks
    // carrier scaling; fixed fallback for anything without a sprite
    float BallDiameter()
    {
        if (_ballSR != null && _ballSR.sprite != null)
            return _ballSR.sprite.bounds.size.x * Mathf.Abs(transform.lossyScale.x);

        return 0.3f;
    }

    // Ember trail particle (under whichever object carries it)
    static ParticleSystem CreateEmbers(Transform parent, bool emitting)
    {
        var go = new GameObject("Embers");
        go.transform.SetParent(parent, false);
        var ps = go.AddComponent<ParticleSystem>();
        // The system is stopped and cleared while configured, then started by Play at the end.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World; // trail stays behind
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.6f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.7f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.11f);
        main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.15f); // drift upward
        main.maxParticles = 300;
        main.playOnAwake = true;
        var emission = ps.emission;
        emission.rateOverTime = 70f; // dense — sparse embers read as flickers at the ball
        emission.enabled = emitting;
        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 0.1f;
        var col = ps.colorOverLifetime;
        col.enabled = true;
        var grad = new Gradient();
        grad.SetKeys(
            new[] { new GradientColorKey(new Color(1f, 0.95f, 0.5f), 0f),
                    new GradientColorKey(new Color(1f, 0.55f, 0.05f), 0.4f),
                    new GradientColorKey(new Color(0.8f, 0.1f, 0.02f), 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 0.6f),
                    new GradientAlphaKey(0f, 1f) });
        col.color = grad;
        var size = ps.sizeOverLifetime;
        size.enabled = true;
        size.size = new ParticleSystem.MinMaxCurve(1f,
            AnimationCurve.Linear(0f, 1f, 1f, 0.3f));
        var rend = go.GetComponent<ParticleSystemRenderer>();
        rend.material = EmberMaterial();
        rend.renderMode = ParticleSystemRenderMode.Billboard;
        ps.Play();
        return ps;
    }

    // Sprites/Default wants a texture, so ONE shared small white texture is
    // created at runtime for all embers
    static Material EmberMaterial()
    {
        // One material is built lazily and shared by every ember system, and it is never
        // destroyed.
        if (_emberMaterial != null) return _emberMaterial;

        var tex = new Texture2D(2, 2);
        tex.filterMode = FilterMode.Point;
        tex.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
        tex.Apply();

        _emberMaterial = new Material(Shader.Find("Sprites/Default")) { mainTexture = tex, name = "Embers" };
        return _emberMaterial;
    }

    /// <summary>
    /// Net catch/score reaction: one wide fire burst at the net rim + a
    /// heap of embers.
    /// </summary>
    public static void BurnNet(Vector3 netPos, float netWidth, int sortingOrder, int sortingLayerID)
    {
        var burstGO = new GameObject("NetFire") { transform = { position = netPos } };
        // _netFrames is only loaded by a FireBall Awake. Before that it is null, and Init then
        // shows no flame.
        burstGO.AddComponent<NetFireBurst>().Init(_netFrames, netWidth, sortingOrder, sortingLayerID);

        var embers = CreateEmbers(burstGO.transform, true);
        var m = embers.main;
        m.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 1.6f);
        m.gravityModifier = new ParticleSystem.MinMaxCurve(-0.3f);
        var sh = embers.shape;
        sh.radius = netWidth * 0.4f;
        var em = embers.emission;
        em.rateOverTime = 0f;
        // Continuous emission is replaced by two bursts, 100 particles in all, well under the cap
        // of 300.
        em.SetBursts(new[] { new ParticleSystem.Burst(0f, 60), new ParticleSystem.Burst(0.25f, 40) });
        // This is the same order NetFireBurst gives its flame sprite.
        embers.GetComponent<ParticleSystemRenderer>().sortingOrder = sortingOrder + 1;
        embers.GetComponent<ParticleSystemRenderer>().sortingLayerID = sortingLayerID;
    }

    // Soft grey smoke puffs — the cooling trail. Each plays the smoke frames
    // once, then is destroyed.
    class SmokePuff : MonoBehaviour
    {
        SpriteRenderer _sr;
        float _t;

        public static void Spawn(Vector2 at, float width, SpriteRenderer under)
        {
            var go = new GameObject("SmokePuff");
            go.transform.position = at;
            var puff = go.AddComponent<SmokePuff>();
            puff._sr = go.AddComponent<SpriteRenderer>();
            // Callers must ensure smoke frames exist, since index 0 is read unchecked. LeaveSmoke
            // returns early when they are empty.
            puff._sr.sprite = _smokeFrames[0];
            if (under != null)
            {
                puff._sr.sortingLayerID = under.sortingLayerID;
                puff._sr.sortingOrder = under.sortingOrder - 1;
            }
            // This makes the puff exactly width wide. For a 0.3 ball, width is 0.51.
            go.transform.localScale = Vector3.one * (width / _smokeFrames[0].bounds.size.x);
        }

        void Update()
        {
            _t += Time.deltaTime;
            if (_t >= PuffLife) { Destroy(gameObject); return; }
            // The frames play once across the puff's life. Min stops rounding from stepping past
            // the last frame.
            _sr.sprite = _smokeFrames[Mathf.Min(_smokeFrames.Length - 1,
                (int)(_t / PuffLife * _smokeFrames.Length))];
        }
    }

    class NetFireBurst : MonoBehaviour
    {
        const float Duration = 1.2f;
        Sprite[] _frames;
        SpriteRenderer _sr;
        float _t, _scale;

        public void Init(Sprite[] frames, float netWidth, int order, int layer)
        {
            _frames = frames;
            // With no frames there is no renderer, so the object just lingers for Duration and
            // Update returns early.
            if (_frames == null || _frames.Length == 0) { Destroy(gameObject, Duration); return; }
            _sr = gameObject.AddComponent<SpriteRenderer>();
            _sr.sortingLayerID = layer;
            _sr.sortingOrder = order + 1;
            _scale = netWidth * 1.4f / _frames[0].bounds.size.x;
            transform.localScale = Vector3.one * _scale;
        }

        void Update()
        {
            _t += Time.deltaTime;
            if (_t >= Duration) { Destroy(gameObject); return; }
            if (_sr == null) return;
            _sr.sprite = _frames[(int)(_t * FrameRate) % _frames.Length];
            // Swell then thin to smoke wisps
            float env = _t < 0.15f ? _t / 0.15f : 1f - (_t - 0.15f) / (Duration - 0.15f);
            transform.localScale = new Vector3(_scale, _scale * Mathf.Lerp(0.3f, 1f, env), 1f);
            _sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(env * 1.5f));
        }
    }
}
