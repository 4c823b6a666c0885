/*
 * Tests whether one layer's bit is set in a LayerMask.
 */
using UnityEngine;

namespace General.Extensions
{
    // *********************************************************************************
    //  * Description      : Extension methods for LayerMask
    // *********************************************************************************
    public static class LayerMaskExtensions
    {
        public static bool Contains(this LayerMask mask, int layer)
        {
            // OR-ing in the layer bit leaves the mask unchanged only if the bit is already set.
            // For example, mask 5 (layers 0 and 2) with layer 2 gives 5|4 = 5, so the result is
            // true.
            return mask == (mask | (1 << layer));
        }
    }
}
