/*
 * Tracks the highest y passed to Update. MaxHeightInMeters is that peak minus the start, so it
 * begins at 0 and never drops; for example, start 2 then updates 5 and 3 give 3.
 */
using General;
using UnityEngine;

namespace Activity.RockClimb
{
    /// <summary>
    /// Calculates peak height player reaches during RockClimb
    /// </summary>
    public class PeakHeightContainer
    {
        private readonly float _startY;
        
        private float _maxY;

        public float MaxHeightInMeters => _maxY - _startY;

        public PeakHeightContainer(float startYPos)
        {
            _startY = startYPos;
            _maxY = startYPos;
        }

        public void Update(float playerY)
        {
            _maxY = Mathf.Max(_maxY, playerY);
        }
    }
}
