/*
 * Marks serialized fields as a PropertyAttribute; holds no data itself.
 */
using UnityEngine;

namespace General.Attributes
{
	public class EnumFlagsAttribute : PropertyAttribute
	{
	}
}
