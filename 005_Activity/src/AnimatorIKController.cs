/*
 * Passes eight target transforms to the Animator's IK pass: four hand and foot goals and four
 * elbow and knee hints. Each is weighted by its Strength when enabled and by zero otherwise. The
 * two events forward OnAnimatorMove and OnAnimatorIK to listeners, and the IK event fires before
 * this component writes its own values. Disabling the component saves each part's Enabled flag and
 * switches every part off. Enabling it restores the saved flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using General.Attributes;

[RequireComponent(typeof(Animator))]
public class AnimatorIKController : General.ValvotixMonoBehaviour
{
    /// <summary>
    /// Raised with the layer index before the goals are written, so a handler can still move the
    /// target transforms for this pass.
    /// </summary>
    public event Action<int> AnimatorIKEvent;
    public event Action AnimatorMovedEvent;
    
    [Serializable]
    public class IkPart
    {
        public Transform Transform;
        /// <summary>
        /// Copy of Enabled that survives disable and enable. It is not serialized, so Awake
        /// rebuilds it from Enabled.
        /// </summary>
        [NonSerialized]
        public bool EnabledState = false;
        public bool Enabled = true;
        public float Strength = 1;
    }
    public IkPart LeftHand;
    public IkPart RightHand;
    public IkPart LeftFoot;
    public IkPart RightFoot;
    public IkPart LeftElbow;
    public IkPart RightElbow;
    public IkPart LeftKnee;
    public IkPart RightKnee;

    public bool FollowRotation
    {
        get => _followRotation;
        set => _followRotation = value;
    }

    [SerializeField]
    private bool _followRotation = true;
    private List<IkPart> _allIkParts;
    [GetComponent]
    private Animator _anim;

    protected override void Awake()
    {
        base.Awake();
        // All eight parts must be assigned before Awake, because the save and load loops touch
        // each one.
        _allIkParts = new List<IkPart>()
        {
            LeftHand, RightHand, LeftFoot, RightFoot, LeftElbow, RightElbow, LeftKnee, RightKnee
        };
        SaveIKStates();
    }

    private void SaveIKStates()
    {
        foreach(var ikPart in _allIkParts)
        {
            ikPart.EnabledState = ikPart.Enabled;
        }
    }

    private void LoadIKStates()
    {
        foreach (var ikPart in _allIkParts)
        {
            ikPart.Enabled = ikPart.EnabledState;
        }
    }

    private void OnEnable()
    {
        LoadIKStates();
    }

    private void OnDisable()
    {
        SaveIKStates();
        foreach (var ikpart in _allIkParts)
        {
            ikpart.Enabled = false;
        }
    }

    private void OnAnimatorMove()
    {
        if (!enabled) return;
        AnimatorMovedEvent?.Invoke();
    }
    private void OnAnimatorIK(int layerIndex)
    {
        if (!enabled) return;
        AnimatorIKEvent?.Invoke(layerIndex);
        SetIKGoalValues(AvatarIKGoal.LeftHand, LeftHand);
        SetIKGoalValues(AvatarIKGoal.RightHand, RightHand);
        SetIKGoalValues(AvatarIKGoal.LeftFoot, LeftFoot);
        SetIKGoalValues(AvatarIKGoal.RightFoot, RightFoot);

        SetIKHintValues(AvatarIKHint.LeftElbow, LeftElbow);
        SetIKHintValues(AvatarIKHint.RightElbow, RightElbow);
        SetIKHintValues(AvatarIKHint.LeftKnee, LeftKnee);
        SetIKHintValues(AvatarIKHint.RightKnee, RightKnee);

        // Only the feet get rotation goals, always at full weight, whatever their Enabled or
        // Strength values.
        if (_followRotation)
        {
            SetIKRotationValues(AvatarIKGoal.RightFoot, RightFoot.Transform.rotation);
            SetIKRotationValues(AvatarIKGoal.LeftFoot, LeftFoot.Transform.rotation);
        }
    }

    private void SetIKGoalValues(AvatarIKGoal goal, IkPart ikPart)
    {
        _anim.SetIKPosition(goal, ikPart.Transform.position);
        _anim.SetIKPositionWeight(goal, ikPart.Enabled ? ikPart.Strength : 0);
    }

    private void SetIKHintValues(AvatarIKHint hint, IkPart ikPart)
    {
        _anim.SetIKHintPosition(hint, ikPart.Transform.position);
        _anim.SetIKHintPositionWeight(hint, ikPart.Enabled ? ikPart.Strength : 0);
    }

    private void SetIKRotationValues(AvatarIKGoal goal, Quaternion rotation)
    {
        _anim.SetIKRotation(goal, rotation);
        // Weight 1 makes the foot take the target rotation fully.
        _anim.SetIKRotationWeight(goal, 1);
    }
}
