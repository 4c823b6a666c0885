/*
 * Holds two sign sprites: Reset blanks both, and SetSigns gives one an X and the other a check,
 * chosen at random.
 */
using UnityEngine;

namespace Activity.SlalomNew
{
    public class Signage : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _signA;
        [SerializeField]
        private SpriteRenderer _signB;
        [SerializeField]
        private Sprite _xSprite;
        [SerializeField]
        private Sprite _checkSprite;

        private void Awake()
        {
            Reset();
        }

        public void Reset()
        {
            _signA.sprite = null;
            _signB.sprite = null;
        }

        public void SetSigns()
        {
            // The integer Range(0, 2) excludes 2, so the result is 0 or 1 with equal chance.
            int result = Random.Range(0, 2);
            _signA.sprite = result == 0 ? _xSprite : _checkSprite;
            _signB.sprite = result == 0 ? _checkSprite : _xSprite;
        }
    }
}
