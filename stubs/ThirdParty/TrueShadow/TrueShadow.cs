// Stand-in for the TrueShadow UI library (LeTai.TrueShadow.TrueShadow): a shadow component the callers
// switch on and off; it draws nothing.
using UnityEngine.EventSystems;

namespace LeTai.TrueShadow
{
    public class TrueShadow : UIBehaviour
    {
    }
}
