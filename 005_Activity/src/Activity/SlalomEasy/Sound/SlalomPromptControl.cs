/*
 * Queues Slalom voice prompts. PlayNextPrompt steps through three coaching lines in order, one per
 * call. PlaySquatObstacleAudioPrompt plays a squat cue or a lean-forward cue at most once per
 * instance, chosen by stance.
 */
using Activity.General.Sound;
using General;
using General.Globals;

namespace Activity.SlalomEasy.Sound {
    /// <summary>
    /// Controls the prompts for squat and stance announcements in SE
    /// </summary>
    public class SlalomPromptControl : ValvotixMonoBehaviour {
        /// <summary>
        /// Keeps track of which prompt needs to be played next
        /// </summary>
        private int _nextPrompt = 1;
        /// <summary>
        /// Set after the first squat prompt so later calls do nothing.
        /// </summary>
        private bool _hasPlayedSquatPrompt;
        
        private const string SquatAudioKey = "Audio/Slalom/Squat_Audio";
        private const string LeanForwardAudioKey = "Audio/Slalom/LeanForward_Audio";
        private const string AimForStarsKey = "Audio/Slalom/Aim_for_stars";
        private const string TuckPelvisKey = "Audio/Slalom/Tuck_pelvis";
        private const string TrunkStraightKey = "Audio/Slalom/Keep_trunk_straight";
        
        /// <summary>
        /// After the third call the counter passes 3, so later calls still increase it but queue
        /// nothing.
        /// </summary>
        public void PlayNextPrompt() {
            switch (_nextPrompt) {
                case 1:
                    ActivityVoice.Enqueue(AimForStarsKey);
                    break;
                case 2:
                    ActivityVoice.Enqueue(TuckPelvisKey);
                    break;
                case 3:
                    ActivityVoice.Enqueue(TrunkStraightKey);
                    break;
            }
            _nextPrompt++;
        }
        
        public void PlaySquatObstacleAudioPrompt() {
            if (_hasPlayedSquatPrompt) return;
            
            // Any stance other than standing gets the lean-forward prompt.
            if (GlobalBehaviours.Global.UserSettings.Stance.IsStanding()) {
                ActivityVoice.Enqueue(SquatAudioKey);
            } else {
                ActivityVoice.Enqueue(LeanForwardAudioKey);
            }
            _hasPlayedSquatPrompt = true;
        }
    }
}
