/*
 * Holds player one's Spine skeleton assets, set in the Inspector and reached through a static
 * instance.
 */
using UnityEngine;
using Spine.Unity;

public class SpineAssetConfig : MonoBehaviour
{
    public static SpineAssetConfig Instance { get; private set; }

    void Awake()
    {
        // Each Awake overwrites Instance, so the last object to wake is the one others see.
        Instance = this;
    }

    [Header("Jalmetec Bison — Player 1 Skeletons")]
    [Tooltip("Drag from Assets/Resources/Animations/Player 1/")]
    public SkeletonDataAsset idleSkeleton;
    public SkeletonDataAsset runSkeleton;
    public SkeletonDataAsset shootSkeleton;
    public SkeletonDataAsset dunkSkeleton;
    public SkeletonDataAsset jumpSkeleton;
}
