/*
 * Shows the serialized title and subtext as a five-second banner the first time the player's
 * cyclist enters this object's chunk, then raises PromptTriggeredEvent. After that, chunk entries
 * are ignored.
 */
using Activity.General;
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.Events;

namespace Activity.Cycling
{
	public class CyclingLevelInstructionPrompt : ValvotixMonoBehaviour
	{
		[TextArea]
		[SerializeField]
		private string _instructionTitle = "";
		
		[TextArea]
		[SerializeField]
		private string _instructionSubtext = "";

		private readonly float _notificationTime = 5f;

		[GetComponent]
		private CyclingLevelChunk _chunk = null;
		
		[FindInScene]
		private PlayerCycleInputController _player = null;

		public UnityEvent PromptTriggeredEvent = null;

		private bool _hasTriggered = false;

		protected override void Start()
		{
			base.Start();
			
			_player.GetCyclist().NewChunkEnteredEvent += ChunkEnteredEvent;
		}

		private void ChunkEnteredEvent(CyclingLevelChunk chunk)
		{
			if (_hasTriggered)
				return;
			
			// Compares by reference, so only the chunk on this same GameObject triggers the
			// prompt.
			if (_chunk == chunk)
			{
				BannerNotification.Notify(_instructionTitle, _instructionSubtext, _notificationTime);
				_hasTriggered = true;
				
				PromptTriggeredEvent.Invoke();
			}
		}
	}
}
