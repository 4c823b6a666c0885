/*
 * Cancel runs the global home button's default action.
 */
using GlobalBehaviours;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Agenda.Loading
{
    public class LoadingCancelButton : ValvotixMonoBehaviour
    {
        public void Cancel()
        {
            GlobalButtonSet.DoHomeButtonDefaultAction();
        }
    }
}
