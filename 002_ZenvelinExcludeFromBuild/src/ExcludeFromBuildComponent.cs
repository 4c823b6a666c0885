/*
 * Empty component that can be added through its "Exclude From Build" menu entry and holds no state
 * or behaviour.
 */
using UnityEngine;

namespace Zenvelin.ExcludeFromBuild
{
	[AddComponentMenu("Exclude From Build")]
	public class ExcludeFromBuildComponent : MonoBehaviour
	{
	}
}
