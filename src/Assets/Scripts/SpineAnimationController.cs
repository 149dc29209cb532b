using UnityEngine;
using Spine.Unity;
using System.Collections;

/// <summary>
/// Drives a Spine SkeletonAnimation from the parent PlayerController:
/// swaps the SkeletonDataAsset between the idle, run, shoot and dunk
/// skeletons depending on the player's state, plays shoot/dunk as one-shots,
/// lifts the skeleton along a short arc while jumping, and flips it to face
/// the movement direction.
/// </summary>
public class SpineAnimationController : MonoBehaviour
{
    [Header("Skeleton Data Assets")]
    public SkeletonDataAsset idleSkeleton;
    public SkeletonDataAsset runSkeleton;
    public SkeletonDataAsset shootSkeleton;
    public SkeletonDataAsset dunkSkeleton;
    public SkeletonDataAsset jumpSkeleton;

    [Header("Animation Names")]
    public string idleAnim = "idle";
    public string runAnim = "run";
    public string shootAnim = "shoot";
    public string dunkAnim = "dunk";
    public string jumpAnim = "jump";

    private SkeletonAnimation skeletonAnim;   // active skeleton (for swapping)
    private PlayerController pc;
    private SkeletonDataAsset currentSkeleton;
    private bool isPlayingOneShot;
    private Vector3 baseLocalPosition;
    /// <summary>
    /// 1 faces right and -1 faces left. It is left unchanged while input is inside the ±0.1 dead
    /// zone, so the skeleton keeps its last facing when the player stops.
    /// </summary>
    public float currentFacingX = 1f;

    private void Awake()
    {
        // Auto-detect PlayerController from parent
        pc = GetComponentInParent<PlayerController>();

        // Fall back to a child SkeletonAnimation if none was wired.
        if (skeletonAnim == null)
            skeletonAnim = GetComponentInChildren<SkeletonAnimation>();
    }

    /// <summary>
    /// This is the rest position that skeleton swaps and OnDisable restore. SetSkeletonAnimation
    /// replaces it together with the skeleton.
    /// </summary>
    private void Start()
    {
        if (skeletonAnim != null)
            baseLocalPosition = skeletonAnim.transform.localPosition;
    }

    /// <summary>Override to wire a specific SkeletonAnimation at runtime.</summary>
    public void SetSkeletonAnimation(SkeletonAnimation anim)
    {
        skeletonAnim = anim;
        if (anim != null)
            baseLocalPosition = anim.transform.localPosition;
    }

    private void Update()
    {
        if (pc == null || skeletonAnim == null) return;

        UpdateFacingDirection();

        // Don't interrupt a one-shot (shoot, dunk) while it plays.
        if (!isPlayingOneShot)
            UpdateAnimationState();
    }

    private void UpdateFacingDirection()
    {
        if (skeletonAnim?.Skeleton == null) return;
        float moveX = pc.GetMoveInputX();

        if (moveX > 0.1f)
            currentFacingX = 1f;
        else if (moveX < -0.1f)
            currentFacingX = -1f;

        skeletonAnim.Skeleton.ScaleX = currentFacingX;
    }

    private void UpdateAnimationState()
    {
        var state = pc.CurrentState;

        if (state == PlayerController.PlayerState.Shooting)
        {
            SwapAndPlayOneShot(shootSkeleton, shootAnim);
        }
        else if (state == PlayerController.PlayerState.Dunking)
        {
            SwapAndPlayOneShot(dunkSkeleton, dunkAnim);
        }
        else if (pc.IsJumping)
        {
            // A jump only lifts the current skeleton. The flag stops a second arc from starting
            // while one is still running.
            if (!_isJumpArcActive)
                StartCoroutine(JumpArc());
        }
        else if (pc.IsMoving)
        {
            SwapAndLoop(runSkeleton, runAnim);
        }
        else
        {
            SwapAndLoop(idleSkeleton, idleAnim);
        }
    }

    private void SwapAndLoop(SkeletonDataAsset data, string animName)
    {
        // Returns early when the asset is already loaded, so the running loop is not restarted
        // every frame.
        if (data == null || currentSkeleton == data) return;
        currentSkeleton = data;
        isPlayingOneShot = false;

        Vector3 lockPos = skeletonAnim.transform.position;
        skeletonAnim.skeletonDataAsset = data;
        // Rebuilding from the new asset resets the skeleton, so the animation and ScaleX are set
        // after this call.
        skeletonAnim.Initialize(true, false);
        skeletonAnim.AnimationState.SetAnimation(0, animName, true);
        skeletonAnim.transform.position = lockPos;

        // Re-apply facing after skeleton reset
        skeletonAnim.Skeleton.ScaleX = currentFacingX;

        // Set scale and local position after init
        skeletonAnim.transform.localScale = GetScaleForSkeleton(data);
        skeletonAnim.transform.localPosition = baseLocalPosition;
    }

    private void SwapAndPlayOneShot(SkeletonDataAsset data, string animName)
    {
        if (data == null || currentSkeleton == data) return;
        currentSkeleton = data;
        // Set before playing, so Update stops choosing states until the Complete handler clears
        // it.
        isPlayingOneShot = true;

        Vector3 lockPos = skeletonAnim.transform.position;
        skeletonAnim.skeletonDataAsset = data;
        skeletonAnim.Initialize(true, false);
        skeletonAnim.transform.position = lockPos;

        // Re-apply facing after skeleton reset
        skeletonAnim.Skeleton.ScaleX = currentFacingX;

        // Set scale and local position after init
        skeletonAnim.transform.localScale = GetScaleForSkeleton(data);
        skeletonAnim.transform.localPosition = baseLocalPosition;

        // Complete fires when the non-looping animation ends. Clearing the flag lets
        // UpdateAnimationState pick the next skeleton.
        skeletonAnim.AnimationState.SetAnimation(0, animName, false).Complete +=
            _ => isPlayingOneShot = false;
    }

    private bool _isJumpArcActive;

    // Deactivation stops the arc's coroutine: drop its flag and its lift with it.
    private void OnDisable()
    {
        StopAllCoroutines();
        // Reset only if an arc was running, because the stopped coroutine never restores its
        // startLocal.
        if (_isJumpArcActive && skeletonAnim != null) skeletonAnim.transform.localPosition = baseLocalPosition;
        _isJumpArcActive = false;
    }

    /// <summary>
    /// Lifts the skeleton along a short sine arc to show a jump,
    /// then returns it to its starting local position.
    /// </summary>
    private IEnumerator JumpArc()
    {
        _isJumpArcActive = true;
        float jumpHeight = 0.5f;
        float duration = 0.4f;  
        float elapsed = 0f;
        
        Vector3 startLocal = skeletonAnim.transform.localPosition;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // With height 0.5 and duration 0.4 s, the peak of 0.5 comes at 0.2 s (t = 0.5). On the
            // last frame t passes 1, so sin(t·π) dips slightly negative until the snap back to
            // startLocal.
            float t = elapsed / duration;
            // Parabolic arc: 0 -> max -> 0
            float yOffset = Mathf.Sin(t * Mathf.PI) * jumpHeight;
            
            skeletonAnim.transform.localPosition = startLocal + new Vector3(0, yOffset, 0);
            yield return null;
        }
        
        skeletonAnim.transform.localPosition = startLocal;
        _isJumpArcActive = false;
    }

    /// <summary>
    /// Matched by reference in this order, so if two fields hold the same asset the first match
    /// wins. Any other asset gets 0.18.
    /// </summary>
    private Vector3 GetScaleForSkeleton(SkeletonDataAsset data)
    {
        // Per-skeleton scale, calibrated to each skeleton's artwork.
        if (data == idleSkeleton) return new Vector3(0.19f, 0.19f, 1f);
        if (data == runSkeleton) return new Vector3(0.19f, 0.19f, 1f);
        if (data == shootSkeleton) return new Vector3(0.5f, 0.5f, 1f);
        if (data == dunkSkeleton) return new Vector3(0.19f, 0.19f, 1f);
        if (data == jumpSkeleton) return new Vector3(0.15f, 0.15f, 1f);
        
        return new Vector3(0.18f, 0.18f, 1f); // Generic fallback
    }
}
