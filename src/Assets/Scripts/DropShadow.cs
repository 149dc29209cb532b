/*
 * Draws an elliptical shadow on the court beneath registered players and the ball. ForPlayer and
 * ForBall each create a separate GameObject carrying a shared generated disc sprite, sorted just
 * above the court background. Players are kept in a static dictionary, so PlayerGround can reach
 * any player's animator. Each LateUpdate, which runs late because of execution order 1000, works
 * out a ground point, a width and a 0–1 closeness factor k, and Place turns k into size and
 * opacity. During shots and passes, the ball's ground point slides from where the flight began
 * toward the hoop floor or the receiver's feet.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Elliptical drop shadow cast onto the court, beneath a player or the ball.</summary>
[DefaultExecutionOrder(1000)]
public class DropShadow : MonoBehaviour
{
    const float MaxAlpha = 0.45f;
    const float MinAlpha = 0.15f;
    const float PlayerWidth = 0.42f; // shadow width as a fraction of the character's height
    const float PlayerFadeHeight = 1.3f; // fully faded once the body is this many heights above the ground
    const float BallWidth = 1.15f; // of the ball's own diameter
    const float BallFadeHeight = 4f;
    /// <summary>
    /// At k = 0 the shadow shrinks to 40% of its width and fades to alpha 0.15.
    /// </summary>
    const float MinScale = 0.4f;
    const float GroundY = -2.77f; // court floor height

    static Sprite _sprite;
    /// <summary>
    /// One shadow per player; PlayerGround also reads animators through it.
    /// </summary>
    static readonly Dictionary<PlayerController, DropShadow> ByPlayer = new Dictionary<PlayerController, DropShadow>();

    SpriteRenderer _sr;
    PlayerController _player;
    SpriteSheetAnimator _anim;
    BasketballController _ball;
    SpriteRenderer _ballSR;
    BasketballController.BallState _lastState;
    float _ballDiameter = 0.3f;

    // Flight tracking, so the shadow can ride along the arc's ground track.
    float _flightStartGround;
    float _flightStartX;
    float _lastGround;

    // ---- creation ----

    public static void ForPlayer(PlayerController p)
    {
        // A second call for the same player is ignored, so no duplicate shadows appear.
        if (p == null || ByPlayer.ContainsKey(p)) return;
        var s = Create("Shadow_" + p.name);
        s._player = p;
        s._anim = p.GetComponentInChildren<SpriteSheetAnimator>();
        ByPlayer[p] = s;
    }

    public static void ForBall(BasketballController ball)
    {
        if (ball == null) return;
        var s = Create("Shadow_Ball");
        s._ball = ball;
        s._ballSR = ball.GetComponent<SpriteRenderer>();
        if (s._ballSR != null && s._ballSR.sprite != null)
            s._ballDiameter = s._ballSR.sprite.bounds.size.x * ball.transform.lossyScale.x;
        // Seeds the floor as the starting ground for the first flight interpolation.
        s._lastGround = GroundY;
    }

    static DropShadow Create(string name)
    {
        var go = new GameObject(name);
        var s = go.AddComponent<DropShadow>();
        s._sr = go.AddComponent<SpriteRenderer>();
        s._sr.sprite = Sprite();
        // Sorting: two slots above the court background, on its layer.
        var bg = GameObject.Find("CourtBackground");
        var bgSR = bg != null ? bg.GetComponent<SpriteRenderer>() : null;
        if (bgSR != null)
        {
            s._sr.sortingLayerID = bgSR.sortingLayerID;
            s._sr.sortingOrder = bgSR.sortingOrder + 2;
        }
        return s;
    }

    // ---- lifecycle ----

    void OnDestroy()
    {
        // The object cast skips Unity's destroyed-object null check, so a destroyed player's key
        // is still removed, but only by the shadow registered under it.
        if ((object)_player != null && ByPlayer.TryGetValue(_player, out var s) && s == this) // a destroyed player too
            ByPlayer.Remove(_player);
    }

    void LateUpdate()
    {
        // A destroyed owner compares equal to null in Unity, so the shadow removes itself.
        if (_player != null) UpdatePlayer();
        else if (_ball != null) UpdateBall();
        else Destroy(gameObject); // owner is gone
    }

    // ---- players ----

    // The disc tracks the feet while the body leaps, so the gap to it — not the
    // displaced body — carries the airborne reading.
    static Vector2 PlayerGround(PlayerController p)
    {
        var anim = ByPlayer.TryGetValue(p, out var s) ? s._anim : null;
        // Feet, not pivot: animations that drop the pivot keep the disc where the sprite is.
        Vector3 c = anim != null ? anim.FeetPosition : p.transform.position;
        return new Vector2(c.x, c.y - p.RootLift);
    }

    void UpdatePlayer()
    {
        float h = _anim != null ? _anim.CharacterHeight : 1.9f;
        float lift = _player.HopHeight + (_anim != null ? _anim.AirLift : 0f);
        // With h = 1.9 and lift 1.235, the fade span is 2.47, so k = 0.5, giving scale 0.7 and
        // alpha 0.3.
        float k = 1f - Mathf.Clamp01(lift / (h * PlayerFadeHeight));
        Place(PlayerGround(_player), h * PlayerWidth, k, show: true);
    }

    // ---- ball ----

    void UpdateBall()
    {
        bool visible = _ball.gameObject.activeInHierarchy && _ballSR != null && _ballSR.enabled;
        float ground = BallGround();
        // Recorded even while hidden, so the next flight starts from the latest ground.
        _lastGround = ground;
        if (!visible) { _sr.enabled = false; return; }

        float r = _ballDiameter * 0.5f;
        // Height of the ball's bottom above its ground; 4 units or more gives k = 0.
        float height = Mathf.Max(0f, _ball.transform.position.y - r - ground);
        float k = 1f - Mathf.Clamp01(height / BallFadeHeight);
        Place(new Vector2(_ball.transform.position.x, ground), _ballDiameter * BallWidth, k, true);
    }

    float BallGround()
    {
        var state = _ball.CurrentState;
        // Tracked on every call, even while held, so the first frame of a flight or pass is
        // detected.
        bool changed = state != _lastState;
        _lastState = state;
        float x = _ball.transform.position.x;
        float r = _ballDiameter * 0.5f;

        if (_ball.Holder != null) return PlayerGround(_ball.Holder).y;

        switch (state)
        {
            case BasketballController.BallState.InFlight:
                // Ground follows horizontal progress toward the hoop. Starting at x = 0 with the
                // hoop at 8, a ball at x = 2 gives f = 0.25, a quarter of the way to the floor
                // under the ball. Under 0.01 units of travel, f = 1.
                if (changed) { _flightStartGround = _lastGround; _flightStartX = x; }
                float tx = _ball.ShotHoopX;
                float f = Mathf.Abs(tx - _flightStartX) > 0.01f
                    ? Mathf.Clamp01((x - _flightStartX) / (tx - _flightStartX)) : 1f;
                return Mathf.Lerp(_flightStartGround, GroundY - r, f);

            case BasketballController.BallState.Passing:
                if (changed) { _flightStartGround = _lastGround; _flightStartX = x; }
                var rec = _ball.PassReceiver;
                // If the receiver is gone, the ground holds at its last value.
                if (rec == null) return _lastGround;
                var rg = PlayerGround(rec);
                float fp = Mathf.Abs(rg.x - _flightStartX) > 0.01f
                    ? Mathf.Clamp01((x - _flightStartX) / (rg.x - _flightStartX)) : 1f;
                return Mathf.Lerp(_flightStartGround, rg.y, fp);

            case BasketballController.BallState.Dead:
                return GroundY - r;

            default:
                // Loose or loading: the ball is resting on the floor.
                return Mathf.Min(_lastGround, _ball.transform.position.y - r);
        }
    }

    // ---- placement ----

    void Place(Vector2 ground, float width, float k, bool show)
    {
        _sr.enabled = show;
        float s = Mathf.Lerp(MinScale, 1f, k);
        transform.position = new Vector3(ground.x, ground.y, 0f);
        // Height is 0.32 of the width, flattening the disc into an ellipse; the sprite is one unit
        // wide, so the scale equals the world width.
        transform.localScale = new Vector3(width * s, width * s * 0.32f, 1f);
        _sr.color = new Color(0f, 0f, 0f, Mathf.Lerp(MinAlpha, MaxAlpha, k));
    }

    static Sprite Sprite()
    {
        if (_sprite != null) return _sprite;
        const int n = 32;
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        var px = new Color32[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Each pixel centre is mapped to -1..1; centres inside the unit circle become
                // opaque white, and the colour is later tinted black with alpha.
                float u = (x + 0.5f) / n * 2f - 1f, v = (y + 0.5f) / n * 2f - 1f;
                px[y * n + x] = (u * u + v * v <= 1f) ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
            }
        tex.SetPixels32(px);
        tex.Apply();
        // Pixels-per-unit equals n, so the 32-pixel disc spans exactly one world unit; the sprite
        // is cached statically and shared by every shadow.
        _sprite = UnityEngine.Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
        return _sprite;
    }
}
