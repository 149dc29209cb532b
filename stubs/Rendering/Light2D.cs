// Stand-in for the Universal Render Pipeline package (UnityEngine.Rendering.Universal): Light2D, state only.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
