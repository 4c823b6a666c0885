/*
 * Moves one door's sections between a raised, closed position and a lowered, open one on a random
 * timer, and builds those sections in the editor to fit a given width. The parent
 * UpDownDoorsObstacle supplies each interval through GetValueForTimer and calls SetStartState from
 * its Start. Update counts down and calls SwapState, which tweens the section parent, plays the
 * parent's audio and arms the next interval.
 */
using System.Collections.Generic;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
    public class UpDownDoor : ValvotixMonoBehaviour
    {
        [FindInScene]
        private BallMazeActivityController _activityController;

        private UpDownDoorsObstacle _doorsParent;

        [SerializeField]
        private DoorSection[] _doorSectionPrefabs;
        
        [SerializeField]
        private Transform _doorSectionParent;

        [SerializeField]
        private Transform _doorRail;
        [SerializeField]
        [HideInInspector]
        private List<DoorSection> _spawnedSections = new List<DoorSection>();
        
        private const float DownPositionBuffer = 0.05f;

        private float _timer;
        private AudioSource _sfx;
        
        private bool _open;
        private const float SwapTime = 1.5f;

        protected override void Awake()
        {
            base.Awake();
            _doorsParent = GetComponentInParent<UpDownDoorsObstacle>();
            _sfx = GetComponentInParent<AudioSource>();
        }

        public void SetStartState(bool isOpen, float timerRatio)
        {
            _open = isOpen;
            // The ratio staggers the first swap: an interval of 5 with ratio 0.4 swaps after 2 s.
            // The interval already includes the multiplier that SetDifficulty sets on the parent.
            _timer = _doorsParent.GetValueForTimer * timerRatio;
            
            if (isOpen)
            {
                _doorSectionParent.localPosition = new Vector3(_doorSectionParent.localPosition.x, DownYPos, _doorSectionParent.localPosition.z);
            }
        }

        private void Update()
        {
            if (_activityController.Finished) return;
            
            _timer -= Time.deltaTime;
            if (_timer < 0f)
            {
                SwapState();
            }
        }

        private void SwapState()
        {
            _sfx.PlayOneShot(_sfx.clip);
            // The target is chosen from the state before it flips: an open door returns to y 0,
            // and a closed one drops to DownYPos (−2.95).
            float yPos = _open ? 0f : DownYPos;
            Vector3 newPos =
                new Vector3(_doorSectionParent.localPosition.x, yPos, _doorSectionParent.localPosition.z);
            _doorSectionParent.DOLocalMove(newPos, SwapTime).SetEase(Ease.InSine).OnComplete(() => _sfx.Stop());
            //set state and increase timer
            _open = !_open;
            // Adding the next interval keeps the overshoot below zero, so later swaps stay on
            // schedule.
            _timer += _doorsParent.GetValueForTimer;
        }
        
        float DownYPos => -3f + DownPositionBuffer;

        public void GenerateDoorSections(float targetWidth)
        {
            if (Application.isPlaying) return;
            
            // first destroy the old sections
            foreach (var section in _spawnedSections)
            {
                if (section != null)
                    DestroyImmediate(section.gameObject);
            }

            _doorRail.transform.localScale = new Vector3(targetWidth, 1f, 1f);

            _spawnedSections = new List<DoorSection>();
            
            // Sections are nominally 2.5 wide and are stretched to fill the width exactly. For
            // example, width 6.4 gives round(2.56) = 3 sections, scale 6.4 / 7.5 ≈ 0.853, spacing
            // ≈ 2.133, and local x positions −3.2, −1.067 and 1.067.
            var numSections = Mathf.RoundToInt(targetWidth/2.5f);
            if (numSections < 1) numSections = 1;

            var effectiveDoorWidth = numSections * 2.5f;
            var targetScaleX = targetWidth / effectiveDoorWidth;
            
            var offset = targetWidth / numSections;
            var initialLocalPos = -offset * numSections / 2;

            while (_spawnedSections.Count < numSections)
            {
                // Each section picks a prefab at random, so every regeneration can change the
                // look.
                var randomIndex = Random.Range(0, _doorSectionPrefabs.Length);
                var newDoorSection = Instantiate(_doorSectionPrefabs[randomIndex], _doorSectionParent);
                newDoorSection.transform.localScale = new Vector3(targetScaleX, 1f, 1f);
                newDoorSection.transform.localPosition = new Vector3(initialLocalPos + offset * _spawnedSections.Count, 0, 0);
                _spawnedSections.Add(newDoorSection);
            }
        }
    }
}
