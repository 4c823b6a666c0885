/*
 * Renders a track connector in one of three looks: a plain connector, a checkpoint or a finish
 * line. SetState swaps materials and shows or hides the ring, the text and the finish-line
 * renderer, and sets whether the piece counts as a checkpoint. ActivateCheckpoint fires at most
 * once per piece. When rewarded, it plays a sound and particles and adds the controller's
 * difficulty-based checkpoint points to the score.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Activity.BallMaze
{
    public class BallMazeConnectorCheckpoint : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer _connector;

        [SerializeField]
        private MeshRenderer _ring;

        [SerializeField]
        private TextMeshPro _checkpointText;

        [SerializeField]
        private MeshRenderer _finishLineRenderer;

        [SerializeField]
        private Material _connectorMaterial;

        [SerializeField]
        private Material _checkpointMaterial;

        [SerializeField]
        private Material _finishLineMaterial;

        [SerializeField]
        private ParticleSystem _checkpointParticles;
        
        /// <summary>
        /// True by default, so a piece whose state was never set can still be activated as a
        /// checkpoint.
        /// </summary>
        public bool IsCheckpoint { get; private set; } = true;
        /// <summary>
        /// Only the FinishLine case of SetState writes this, setting it to true.
        /// </summary>
        public bool IsFinishLine { get; private set; }

        public bool Activated { get; private set; }

        public void ActivateCheckpoint(bool reward)
        {
            // Plain connectors never activate, and an already activated checkpoint is not rewarded
            // again.
            if (!IsCheckpoint)
            {
                return;
            }

            if (Activated)
            {
                return;
            }
            
            Activated = true;

            // The label is hidden on activation, rewarded or not.
            _checkpointText.enabled = false;

            if (reward)
            {
                FindAnyObjectByType<BallMazeRewardSound>().PlayRewardSound();
                
                _checkpointParticles.Play();

                BallMazeActivityController activityController = FindAnyObjectByType<BallMazeActivityController>();
                // The points come from NumPointsForCheckpoint, so a harder round pays more, from 1
                // to 5.
                activityController.ScoreManager.IncreaseScore(activityController.NumPointsForCheckpoint);
            }
        }

        public enum ConnectorState
        {
            Connector,
            Checkpoint,
            FinishLine
        }
        
        public void SetState(ConnectorState state)
        {
            // A finish line also counts as a checkpoint, so it can be activated too.
            IsCheckpoint = state == ConnectorState.Checkpoint || state == ConnectorState.FinishLine;
            switch (state)
            {
                case (ConnectorState.Connector):
                    _connector.material = _connectorMaterial;
                    _ring.gameObject.SetActive(false);
                    _checkpointText.enabled = false;
                    _finishLineRenderer.enabled = false;
                    break;
                case (ConnectorState.Checkpoint):
                    _connector.material = _checkpointMaterial;
                    _ring.gameObject.SetActive(true);
                    _ring.material = _checkpointMaterial;
                    // A checkpoint that was already passed keeps its label hidden when its state
                    // is set again.
                    _checkpointText.enabled = !Activated;
                    _finishLineRenderer.enabled = false;
                    break;

                case (ConnectorState.FinishLine):
                    _connector.material = _finishLineMaterial;
                    _ring.gameObject.SetActive(true);
                    _ring.material = _finishLineMaterial;
                    _checkpointText.enabled = false;
                    _finishLineRenderer.enabled = true;
                    IsFinishLine = true;
                    break;
            }
        }
    }
}
