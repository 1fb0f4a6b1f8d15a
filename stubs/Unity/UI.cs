// Stand-in for Unity's UI Image: a component that only holds its color. It is not Unity and
// draws nothing.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }
}
