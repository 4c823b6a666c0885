/*
 * Kinds of rafting collectible: standard, two-hand, timed and double.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Activity.Rafting{
    public enum CollectibleObjectType
    {
        Standard,

        TwoHand,

        Timed,

        Double
    }
}
