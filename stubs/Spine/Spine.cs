// Stand-in for the Spine runtime (namespace Spine): AnimationState, TrackEntry, Skeleton, Bone.
// Without skeleton data every animation lasts StandInDuration seconds and the skeleton has only
// its "root" bone at the origin.
using System.Collections.Generic;
using Spine.Unity;

namespace Spine
{
    public class Bone
    {
        internal Bone() { }
        public float WorldX { get; }
        public float WorldY { get; }
    }

    public class Skeleton
    {
        internal readonly SkeletonDataAsset data;
        readonly Dictionary<string, Bone> _bones = new Dictionary<string, Bone>();
        internal Skeleton(SkeletonDataAsset data) { this.data = data; _bones["root"] = new Bone(); }

        public float ScaleX { get; set; } = 1f;
        public Bone FindBone(string boneName) => boneName != null && _bones.TryGetValue(boneName, out Bone b) ? b : null;
    }

    public class TrackEntry
    {
        internal bool loop;
        internal float time, duration;
        public event AnimationState.TrackEntryDelegate Complete;
        internal void FireComplete() => Complete?.Invoke(this);
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        internal const float StandInDuration = 1f;
        readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = new TrackEntry { loop = loop, duration = StandInDuration };
            _tracks[trackIndex] = e;
            return e;
        }

        // Advances every track; Complete fires each time a loop ends, or once when a one-shot ends.
        internal void Update(float deltaTime)
        {
            foreach (TrackEntry e in new List<TrackEntry>(_tracks.Values))
            {
                float before = e.time;
                e.time += deltaTime;
                if (e.loop) { for (int n = (int)(before / e.duration) + 1; n * e.duration <= e.time; n++) e.FireComplete(); }
                else if (before < e.duration && e.time >= e.duration) e.FireComplete();
            }
        }
    }
}
