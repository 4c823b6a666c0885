using UnityEngine;

namespace Activity.SlalomEasy
{
    /// <summary>
    /// Marks a control point as a selectable branch. SplineKnower only counts connected segments
    /// that carry this component.
    /// </summary>
    public class SplineConnector : MonoBehaviour
    {
        [SerializeField] private SplineConnectionDirection _connectionDirection;
        
        public SplineConnectionDirection ConnectionDirection => _connectionDirection;
    }
}
