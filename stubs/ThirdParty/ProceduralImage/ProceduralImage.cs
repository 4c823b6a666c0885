// Stand-in for the ProceduralImage UI library (UnityEngine.UI.ProceduralImage.ProceduralImage and its
// corner modifiers FreeModifier, OnlyOneEdgeModifier): an Image with a border width and corner radii
// that the callers set; it draws nothing of its own.
using UnityEngine;

namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image
    {
        public float BorderWidth;
    }
}

public abstract class ProceduralImageModifier : MonoBehaviour
{
}

public class FreeModifier : ProceduralImageModifier
{
    /// <summary>The four corner radii.</summary>
    public Vector4 Radius;
}

public class OnlyOneEdgeModifier : ProceduralImageModifier
{
    public enum ProceduralImageEdge
    {
        Top,
        Bottom,
        Left,
        Right
    }

    public float Radius;
    public ProceduralImageEdge Side;
}
