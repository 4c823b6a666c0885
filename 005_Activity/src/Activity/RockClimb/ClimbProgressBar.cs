/*
 * Climb progress bar made of one ClimbProgressChunk per mountain. _mountainIndex selects the chunk
 * for the mountain being climbed, and progress updates and single connections go to it.
 * CompleteCurrentMountainAndMoveOn fills that chunk and advances the index, and ResetMountainIndex
 * returns it to the first. ConnectToMountains instead pairs mountains with chunks by position.
 * Open and Close animate only the x scale, and Start closes the bar instantly.
 */
using DG.Tweening;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    public class ClimbProgressBar : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Chunk i belongs to mountain i, and there must be at least as many chunks as mountains,
        /// or indexing throws IndexOutOfRangeException.
        /// </summary>
        [SerializeField] private ClimbProgressChunk[] _climbProgressChunks;

        private Mountain[] _currentMountains;
        private float _totalMountainHeight;
        private int _mountainIndex = 0;

        protected override void Start()
        {
            base.Start();
            Close(animate: false);
        }
        
        public void Open(bool animate=true)
        {
            // Finishes any running tween first so it cannot keep scaling after this call, for
            // example when Close(false) follows an animated Open.
            transform.DOComplete();
            if (animate)
            {
                transform.DOScaleX(1, 0.5f).SetEase(Ease.OutBack);
            }
            else
            {
                transform.localScale = new Vector3(
                    1, 
                    transform.localScale.y, 
                    transform.localScale.z
                );
            }
        }
        public void Close(bool animate=true)
        {
            transform.DOComplete();
            if (animate)
            {
                transform.DOScaleX(0, 0.3f).SetEase(Ease.InBack);
            }
            else
            {
                transform.localScale = new Vector3(
                    0,
                    transform.localScale.y,
                    transform.localScale.z
                );
            }
        }

        public void ShowCurrentMountainProgress()
        {
            // Loop through all climb progress chunks
            for (int i = 0; i < _climbProgressChunks.Length; i++)
            {
                // If the chunk is for the current mountain, show data.
                // Otherwise, hide it
                _climbProgressChunks[i].Show(i == _mountainIndex);
            }
        }

        public void ShowAllMountainProgress()
        {
            // Loop through all climb progress chunks
            for (int i = 0; i < _climbProgressChunks.Length; i++)
            {
                // Show data
                _climbProgressChunks[i].Show(true);
            }
        }

        public void UpdateCurrentMountainProgress(float playerYPos)
        {
            // Passes the player's world y to the current chunk, which turns it into a fill
            // fraction.
            _climbProgressChunks[_mountainIndex].UpdateProgress(playerYPos);
        }

        public void CompleteCurrentMountainAndMoveOn(Mountain m)
        {
            _climbProgressChunks[_mountainIndex].FillProgress();
            // After the last mountain this index can point one past the final chunk, so
            // ResetMountainIndex must run before the next call that indexes _climbProgressChunks.
            _mountainIndex++;
        }

        public void ConnectMountainToTrackProgress(Mountain m)
        {
            _climbProgressChunks[_mountainIndex].ConnectMountain(m);
        }

        public void ResetMountainIndex()
        {
            _mountainIndex = 0;
        }

        public void ResetMountainProgress()
        {
            foreach (var iChunk in _climbProgressChunks)
            {
                iChunk.ClearProgress();
                iChunk.EraseMountainData();
            }
        }
        
        public void ConnectToMountains(Mountain[] mountains)
        {
            _currentMountains = mountains;
            _totalMountainHeight = 0;
            for (int i = 0; i < mountains.Length; i++)
            {
                Mountain iMountain = mountains[i];
                _climbProgressChunks[i].ConnectMountain(iMountain);
                _totalMountainHeight += iMountain.GetTotalHeight();
            }
        }
    }
}
