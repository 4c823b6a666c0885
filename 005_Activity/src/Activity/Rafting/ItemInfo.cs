/*
 * Describes one entry of a spawn pattern: an item type plus one or two lateral positions in [-1,
 * 1], where negative values fall on the left. The side properties pick which hand each position
 * belongs to, ArcPosition turns a position into a distance from a side, and ToOneHanded mirrors
 * the position for a single playing side.
 */
using System;
using General.Globals;
using UnityEngine;

namespace Activity.Rafting
{
    [Serializable]
    public class ItemInfo
    {
        public CollectibleObjectType Type;
        
        [Range(-1,1)]
        public float Position;

        [Range(-1,1)]
        public float SecondaryPosition;

        public Side FirstItemSide
        {
            get
            {
                // For a Double, the lower position is the left item. Equal positions put both
                // items on the left, because SecondItemSide also uses <=.
                if (Type == CollectibleObjectType.Double)
                {
                    return Position <= SecondaryPosition ? Side.Left: Side.Right;
                }

                return Position < 0 ? Side.Left : Side.Right;
            }
        }

        public Side SecondItemSide
        {
            get
            {
                return SecondaryPosition <= Position ? Side.Left : Side.Right;
            }
        }

        /// <summary>
        /// Left gives 1 + position and Right gives 1 - position. So -1 measured from the left or 1
        /// measured from the right gives 0, and the centre gives 1.
        /// </summary>
        public float ArcPosition(Side measureFromSide, float position)
        {
            return measureFromSide switch
            {
                Side.Left => 1 + position,
                Side.Right => 1 - position,
                _ => throw new Exception("Must specify a side to get the arc position")
            };
        }

        
        /// <summary>
        /// Called when its known that it's a one handed rule. Remaps the positions so the one handed mechanics line up properly
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public ItemInfo ToOneHanded(Side side)
        {
            if (side == Side.None || side == Side.Both)
            {
                return this;
            }

            var xmodifier = side == Side.Right ? 1 : -1;

            return new ItemInfo
            {
                Type = Type,
                Position = Position * xmodifier
            };
        }
    }
}
