// Stand-in for spine-unity (Spine.Unity): SkeletonDataAsset, SkeletonRenderer, SkeletonAnimation.
// No skeleton data is read and nothing is drawn; the skeleton and its animation state are kept
// so that animations advance with Time.deltaTime and fire their Complete events.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject { }

    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Skeleton Skeleton { get; private set; }

        // Builds the skeleton from skeletonDataAsset (none without one); overwrite rebuilds a valid one.
        public virtual void Initialize(bool overwrite, bool quiet = false)
        {
            if (Skeleton != null && !overwrite && Skeleton.data == skeletonDataAsset) return;
            Skeleton = skeletonDataAsset == null ? null : new Skeleton(skeletonDataAsset);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState AnimationState { get; private set; }

        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset, bool destroyWhenUnused = false)
        {
            var sa = new GameObject("New Spine GameObject").AddComponent<SkeletonAnimation>();
            sa.skeletonDataAsset = skeletonDataAsset;
            sa.Initialize(false);
            return sa;
        }

        public override void Initialize(bool overwrite, bool quiet = false)
        {
            if (AnimationState != null && !overwrite && Skeleton != null && Skeleton.data == skeletonDataAsset) return;
            base.Initialize(true, quiet);
            AnimationState = Skeleton == null ? null : new AnimationState();
        }

        void Awake() => Initialize(false);

        void Update() => AnimationState?.Update(Time.deltaTime);
    }
}
