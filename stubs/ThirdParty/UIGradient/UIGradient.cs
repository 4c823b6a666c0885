// Stand-in for the UIGradient effect (JoshH.UI.UIGradient): a gradient mesh effect with two colours that
// the callers set; it recolours nothing.
using UnityEngine;
using UnityEngine.UI;

namespace JoshH.UI
{
    public class UIGradient : BaseMeshEffect
    {
        public Color LinearColor1 = Color.white;
        public Color LinearColor2 = Color.white;
    }
}
