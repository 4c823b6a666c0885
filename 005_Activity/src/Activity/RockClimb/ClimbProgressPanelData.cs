using UnityEngine;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    /// <summary>
    /// Singular data (such as gems collected, meters climbed etc.)
    /// attached to a ClimbProgressPanel
    /// </summary>
    public class ClimbProgressPanelData : MonoBehaviour
    {
        [SerializeField] private Text _dataText;

        /// <summary>
        /// Hiding deactivates the whole entry object, not just its text.
        /// </summary>
        public void ShowData(bool state)
        {
            gameObject.SetActive(state);
        }

        /// <summary>
        /// The caller formats the string, including any units.
        /// </summary>
        public void SetDataString(string data)
        {
            _dataText.text = data;
        }
    }
}
