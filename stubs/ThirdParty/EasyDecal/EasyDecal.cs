// Stand-in for the Easy Decal package (ch.sycoforge.Decal): the decal component, placed and scaled through its transform.
using UnityEngine;

namespace ch.sycoforge.Decal
{
    public class EasyDecal : MonoBehaviour
    {
    }
}
