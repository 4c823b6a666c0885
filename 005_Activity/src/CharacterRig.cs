/*
 * Holds references to a humanoid character's root and thirteen joints: the spine, then shoulder,
 * elbow and hand on each arm, and hip, knee and foot on each leg. They are set in the inspector or
 * filled from the Animator's humanoid avatar through the Auto Populate context menu. Other code
 * reads them through getter-only properties.
 */
using System.Linq;
using General.Extensions;
using UnityEngine;

public class CharacterRig : MonoBehaviour
{
    [Header("Character Rig")]
    [SerializeField]
    private Transform _character;

    [Header("Character Body")]
    [SerializeField]
    private Transform _characterCenterBody;

    [Header("Character Left Arm")]
    [SerializeField]
    private Transform _characterLeftShoulder;
    [SerializeField]
    private Transform _characterLeftElbow;
    [SerializeField]
    private Transform _characterLeftHand;

    [Header("Character Right Arm")]
    [SerializeField]
    private Transform _characterRightShoulder;
    [SerializeField]
    private Transform _characterRightElbow;
    [SerializeField]
    private Transform _characterRightHand;

    [Header("Character Left Leg")]
    [SerializeField]
    private Transform _characterLeftHip;
    [SerializeField]
    private Transform _characterLeftKnee;
    [SerializeField]
    private Transform _characterLeftFoot;

    [Header("Character Right Leg")]
    [SerializeField]
    private Transform _characterRightHip;
    [SerializeField]
    private Transform _characterRightKnee;
    [SerializeField]
    private Transform _characterRightFoot;


    /// <summary>
    /// Getters only; the fields change only through the inspector or PopulateTransforms.
    /// </summary>
    public Transform Character => _character;
    public Transform CharacterCenterBody => _characterCenterBody;
    public Transform CharacterLeftShoulder => _characterLeftShoulder;
    public Transform CharacterLeftElbow => _characterLeftElbow;
    public Transform CharacterLeftHand => _characterLeftHand;
    public Transform CharacterRightShoulder => _characterRightShoulder;
    public Transform CharacterRightElbow => _characterRightElbow;
    public Transform CharacterRightHand => _characterRightHand;
    public Transform CharacterLeftHip => _characterLeftHip;
    public Transform CharacterLeftKnee => _characterLeftKnee;
    public Transform CharacterLeftFoot => _characterLeftFoot;
    public Transform CharacterRightHip => _characterRightHip;
    public Transform CharacterRightKnee => _characterRightKnee;
    public Transform CharacterRightFoot => _characterRightFoot;


    /// <summary>
    /// Editor helper. For each joint it finds the avatar's human bone entry by its humanoid name,
    /// takes that entry's bone name and searches this object's hierarchy for a child with that
    /// name.
    /// </summary>
    [ContextMenu("Auto Populate")]
    public void PopulateTransforms()
    {
        // Needs an Animator on this same object; without one, no field changes and an error is
        // logged.
        var animator = GetComponent<Animator>();
        if (animator != null)
        {
            // The root is this object itself, not a bone.
            _character = transform;
            // The spine bone serves as the body center. First throws if the avatar has no entry
            // with the given human name, which leaves this and all later fields with their old
            // values.
            _characterCenterBody = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "Spine").boneName);
            _characterLeftShoulder = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "LeftUpperArm").boneName);
            // Elbows map to LowerArm and shoulders to UpperArm. The legs follow the same pattern,
            // with UpperLeg for the hip and LowerLeg for the knee.
            _characterLeftElbow = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "LeftLowerArm").boneName);
            _characterLeftHand = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "LeftHand").boneName);
            _characterRightShoulder = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "RightUpperArm").boneName);
            _characterRightElbow = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "RightLowerArm").boneName);
            _characterRightHand = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "RightHand").boneName);
            _characterLeftHip = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "LeftUpperLeg").boneName);
            _characterLeftKnee = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "LeftLowerLeg").boneName);
            _characterLeftFoot = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "LeftFoot").boneName);
            _characterRightHip = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "RightUpperLeg").boneName);
            _characterRightKnee = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "RightLowerLeg").boneName);
            _characterRightFoot = transform.FindChildrenRecursive(animator.avatar.humanDescription.human.First(x => x.humanName == "RightFoot").boneName);
        }
        else
        {
            // A humanoid avatar is needed as well, because every lookup reads its human
            // description.
            Debug.LogError("Can't Populate, No Animator attached with Humanoid Avatar");
        }
    }
    public void MakeIntoRagdoll()
    {

    }
}
