// Stand-in for UnityEngine (Unity engine core), namespace UnityEngine.Rendering: GraphicsTier.
namespace UnityEngine.Rendering
{
    public enum GraphicsTier { Tier1, Tier3 }
}
