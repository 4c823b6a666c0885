using UnityEngine;

namespace Activity.General
{
    /// <summary>
    /// Overlay shown while an activity builds its level; the intro cameras hide it once the scene
    /// reports Prepared.
    /// </summary>
    public class PrepareUI : MonoBehaviour
    {
        [SerializeField] private GameObject _prepareText;

        public void EnablePrepareText()
        {
            gameObject.SetActive(true);
            if (_prepareText != null)
            {
                _prepareText.SetActive(true);
            }
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
