/*
 * A trigger volume that advances the Slalom prompt sequence when a collider belonging to a
 * PlayerControl enters it.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy.Sound {
    public class SlalomPromptTrigger : ValvotixMonoBehaviour {
        [FindInScene]
        private SlalomPromptControl _promptControl;
        
        private void OnTriggerEnter(Collider coll) {
            // Only play prompts for the player
            if (coll.GetComponentInParent<PlayerControl>() == null) {
                return;
            }
            
            // Each qualifying entry advances the sequence by one prompt.
            _promptControl.PlayNextPrompt();
        }
    }
}
