using General;
using UnityEngine;

namespace Activity.Rafting
{
    /// <summary>
    /// MonoBehaviour class for managing the Boat during rafting
    /// </summary>
    public class Boat : ValvotixMonoBehaviour
    {
    }
}
