/*
 * One instantiated terms row, with a title and body on the left and on the right, each driven by
 * an I2 Localize component. Each setter either points its Localize at a term or, for a null or
 * empty term, switches it off and blanks the text.
 */
using General;

using I2.Loc;

using TMPro;

using UnityEngine;

namespace UI.Login
{
    public class TermsOfServiceBody : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Localize _leftBody;

        [SerializeField]
        private Localize _leftTitle;

        [SerializeField]
        private Localize _rightBody;

        [SerializeField]
        private Localize _rightTitle;

        public void SetLeftBodyTerm(string term)
        {
            SetTerm(_leftBody, term);
        }

        public void SetRightBodyTerm(string term)
        {
            SetTerm(_rightBody, term);
        }

        public void SetLeftTitleTerm(string term)
        {
            SetTerm(_leftTitle, term);
        }

        public void SetRightTitleTerm(string term)
        {
            SetTerm(_rightTitle, term);
        }

        /// <summary>
        /// Turning Localize off stops it from refilling the text, so an empty term leaves the field
        /// blank rather than showing an old or template value.
        /// </summary>
        private void SetTerm(Localize localize, string term)
        {
            if (!string.IsNullOrEmpty(term))
            {
                localize.enabled = true;
                localize.Term = term;
            }
            else
            {
                localize.enabled = false;
                TMP_Text text = localize.GetComponent<TMP_Text>();
                // A Localize without a TMP_Text on the same object is only disabled.
                if (text)
                {
                    text.text = string.Empty;
                }
            }
        }
    }
}
