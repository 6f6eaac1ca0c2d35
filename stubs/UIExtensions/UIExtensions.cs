// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): the line renderer and flippable graphics
// the HUD uses. They hold their state; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] Vector2[] m_points = new Vector2[0];
        public Vector2[] Points { get => m_points; set { m_points = value ?? new Vector2[0]; SetVerticesDirty(); } }
        public float Resolution { get; set; }
    }

    public class UIFlippable : MonoBehaviour
    {
        [SerializeField] bool m_Horizontal;
        [SerializeField] bool m_Veritical;
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Veritical; set => m_Veritical = value; }
    }
}
