/*
 * Gives the opponent controller the spawned model's animator and skinned mesh, so it can drive
 * animation and set the skin material.
 */
using UnityEngine;

namespace Activity.Pickleball
{
    public class OpponentModel : MonoBehaviour
    {
        [SerializeField] private PickleballCharacterAnimator _animator;
        [SerializeField] private SkinnedMeshRenderer _skinnedMeshRenderer;
        public PickleballCharacterAnimator Animator => _animator;
        public SkinnedMeshRenderer SkinnedMeshRenderer => _skinnedMeshRenderer;
    }
}
