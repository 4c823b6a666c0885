/*
 * Random pick, copy and in-place shuffle for lists, all drawing on UnityEngine.Random, so their
 * results follow its global seed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace General.Extensions
{
    // *********************************************************************************
    //  * Description      : Extension methods for operations on lists
    // *********************************************************************************
    public static class ListExtensions
    {
        // *********************************************************
        //  * Method Name	    : Random
        //  * Description	    : Gets random value from List
        //  * Inputs	        : Searchable List
        //  * Output	        : Anything
        // * *******************************************************
        public static T Random<T>(this IList<T> listToSearch)
        {
            // An empty list yields default(T) rather than throwing, which is null for reference
            // types.
            if (listToSearch.Count == 0)
            {
                return default(T);
            }
            
            // The int overload of Range excludes its maximum, so index stays within 0 to Count-1.
            int index = UnityEngine.Random.Range(0, listToSearch.Count);
            return listToSearch[index];
        }
        
        public static List<T> ShallowClone<T>(this IEnumerable<T> list)
        {
            return new List<T>(list);
        }
        
        public static void Shuffle<T>(this IList<T> list)  
        {  
            int n = list.Count;  
            while (n > 1) 
            {  
                n--;  
                // This is a Fisher–Yates shuffle: each pass swaps position n with a random k from
                // 0 to n inclusive. Because k may equal n, an item can stay where it is.
                int k = UnityEngine.Random.Range(0, n + 1);  
                (list[n], list[k]) = (list[k], list[n]);
            }
        }
    }
}
