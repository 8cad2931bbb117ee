// Stand-in for the Unity engine: UI graphics (RectTransform, Image) as values, nothing drawn
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        // A UI object is laid out by a RectTransform; one made without it gets it here.
        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? (RectTransform)gameObject.AddComponentInternal(typeof(RectTransform)); }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }
}
