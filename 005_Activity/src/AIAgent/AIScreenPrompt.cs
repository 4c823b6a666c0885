/*
 * Registers one screen's context and voice actions with the AIAgentManager singleton, then
 * delivers the screen's line through the agent, a narration clip or a subtitle. Activate always
 * calls Cleanup first, so _appContext and _capabilities hold only the latest registration, and
 * Cleanup hands exactly that back. _lineDelivered outlives Cleanup, which lets a reopened screen
 * skip its line.
 */
using System.Collections.Generic;
using General.Globals;
using I2.Loc;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// One screen's use of the agent. Activate adds the screen's context and voice actions and
    /// delivers its line; Cleanup takes them away again. The prompt may be activated again after a
    /// cleanup.
    /// </summary>
    public class AIScreenPrompt
    {
        private readonly Behaviour _owner;
        private readonly AIScreenPromptConfig _config;
        private readonly AudioSource _audioSource;

        private readonly List<AIAgentCapability> _capabilities = new List<AIAgentCapability>();
        private AIAgentAppContext _appContext;
        /// <summary>
        /// Never reset, not even by Cleanup, so the line is delivered once per instance unless
        /// Activate is given forceContinue.
        /// </summary>
        private bool _lineDelivered;
        private bool _isOpen;

        public AIScreenPrompt(Behaviour owner, AIScreenPromptConfig config, AudioSource audioSource = null)
        {
            _owner = owner;
            _config = config;
            _audioSource = audioSource;
        }

        /// <summary>
        /// ForceAgentOff makes this prompt act as if the agent were off, even when the manager
        /// reports it active.
        /// </summary>
        public bool IsAgentActive => AIAgentManager.IsAgentActive && !_config.ForceAgentOff;

        /// <summary>
        /// The line is delivered on the first activation; a later one delivers it again only when
        /// forceContinue is set.
        /// </summary>
        public void Activate(bool forceContinue = false)
        {
            // Removes anything left from an earlier Activate so capabilities are not registered
            // twice; it does nothing when not open.
            Cleanup();

            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            // Without a manager nothing is registered and _isOpen stays false, so a later Cleanup
            // returns at once.
            if (manager == null)
            {
                return;
            }

            _isOpen = true;
            _appContext = manager.AddAIAppContext(_owner, _config.ContextDescription);
            foreach (AIScreenPromptAction action in _config.Actions)
            {
                AIAgentCapability capability = manager.AddAIFunctionality(action.Key, action.Hint, action.Callback, this);
                if (capability == null)
                {
                    continue;
                }

                capability.Enabled = !action.StartsDisabled;
                _capabilities.Add(capability);
            }

            if (_config.WidgetSortingOrderOverride.HasValue)
            {
                manager.SetWidgetSortingOrder(_config.WidgetSortingOrderOverride.Value);
            }

            // Example: Activate() delivers the line; after Cleanup, a second Activate() only
            // reopens the prompt with deliverLine false, while Activate(true) delivers it again.
            if (_lineDelivered && !forceContinue)
            {
                manager.OpenScreenPrompt(_config, deliverLine: false);
                return;
            }

            // Set before the route is chosen, so a subtitle or narration counts as delivered just
            // as the agent's line does.
            _lineDelivered = true;
            if (IsAgentActive)
            {
                manager.OpenScreenPrompt(_config);
            }
            else if (_config.VoiceOnlyWhenAiOff && _audioSource != null)
            {
                // With the agent off and VoiceOnlyWhenAiOff set, plays the AiOff key (or
                // NarratorKey when that is empty) with no subtitle. Without an audio source, the
                // subtitle branch runs instead.
                PlayNarration(_config.ResolveNarratorKey(false));
            }
            else
            {
                manager.ShowSubtitleLine(_config);
            }
        }

        public void Cleanup()
        {
            if (!_isOpen)
            {
                return;
            }

            _isOpen = false;
            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            if (manager == null)
            {
                return;
            }

            foreach (AIAgentCapability capability in _capabilities)
            {
                manager.RemoveAIFunctionality(capability);
            }

            _capabilities.Clear();
            manager.RemoveAIAppContext(_appContext);
            _appContext = null;

            if (_config.WidgetSortingOrderOverride.HasValue)
            {
                manager.ResetWidgetSortingOrder();
            }

            manager.CloseScreenPrompt(_config.ForegroundTag);
            manager.CloseSubtitle();
        }

        public void SetActionEnabled(string key, bool enabled)
        {
            // Every capability with a matching ActionKey is toggled; an unknown key changes
            // nothing.
            foreach (AIAgentCapability capability in _capabilities)
            {
                if (capability.ActionKey == key)
                {
                    capability.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Says one more line on this screen; the display key is looked up in the term table.
        /// </summary>
        public void Speak(string narratorKey, string displayKey, bool listenAfter)
        {
            string displayText = string.IsNullOrEmpty(displayKey) ? null : LocalizationManager.GetTranslation(displayKey);
            SpeakLine(narratorKey, displayText, listenAfter);
        }

        public void SpeakAndListen(string narratorKey, string displayKey, string displayText)
        {
            if (string.IsNullOrEmpty(displayText) && !string.IsNullOrEmpty(displayKey))
            {
                displayText = LocalizationManager.GetTranslation(displayKey);
            }

            SpeakLine(narratorKey, displayText, true);
        }

        private void SpeakLine(string narratorKey, string displayText, bool listenAfter)
        {
            // Unlike Activate, this has no subtitle fallback: with the agent off and no audio
            // source, the line is dropped.
            if (IsAgentActive)
            {
                Singleton<AIAgentManager>.Instance.SpeakScreenLine(_config, narratorKey, displayText, listenAfter);
            }
            else if (_audioSource != null)
            {
                PlayNarration(narratorKey);
            }
        }

        private void PlayNarration(string narratorKey)
        {
            // A set NarratorClipOverride replaces every narrator key, so each narration of this
            // prompt plays that one clip.
            AudioClip clip = _config.NarratorClipOverride != null ? _config.NarratorClipOverride : NarratorAudio.GetClip(narratorKey);
            if (clip == null)
            {
                return;
            }

            // Stops any clip in progress so the new line cuts it off; when no clip is found, the
            // old one keeps playing.
            _audioSource.Stop();
            _audioSource.clip = clip;
            _audioSource.Play();
        }
    }
}
