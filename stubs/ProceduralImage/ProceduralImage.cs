// Stand-in for Procedural UI Image (UnityEngine.UI.ProceduralImage): an Image with a border width; nothing is drawn.
namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image
    {
        [SerializeField] float borderWidth;
        public float BorderWidth { get => borderWidth; set => borderWidth = value; }
    }
}
