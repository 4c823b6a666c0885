/*
 * Runs a pose-matching loop: it plants a pose plant prefab under the growth parent, triggers the
 * coach animator with that plant's pose name, and listens to the LineRendererBody alignment
 * events. While the tracked body stays aligned, Update adds up hold time and drives the countdown
 * text, the circle and the plant's scale. Reaching the hold time sets PoseComplete, which blocks
 * the handlers and Update until CompletionRoutine moves the plant into the forest, plants the next
 * one and clears the flag. FadePoseVisualRoutine holds the one active fade of the body lines and
 * the coach material.
 */
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InputValvotix.MoveNet;
using DG.Tweening;

public class PoseGardenController : MonoBehaviour
{
    /// <summary>
    /// Prefabs planted in turn; this must not be empty, since PlantNewPosePlant takes the index
    /// modulo its length.
    /// </summary>
    public PosePlant[] PosePlants;

    [Header("UI")]
    public CanvasGroup PoseInformationGroup;
    public CanvasGroup CongratulationsGroup;
    public Text Pose_Guidance;
    public Text CountdownText;
    public Image CountdownCircle;

    [Header("Game Elements")]
    public LineRendererBody PoseBody;
    public GameObject CoachMeshParent;
    public Animator CoachPoseAnimator;
    public PosePlant CurrentTree;
    public Transform TreeGrowthParent;
    public Transform ForestParent;

    [Header("Parameters")]
    public float PoseHoldTime = 5;
    public float MaxTreeScale = 1;
    /// <summary>
    /// Seconds the current pose has been held, clamped to 0..PoseHoldTime and reset only at the end
    /// of CompletionRoutine.
    /// </summary>
    float CurrentPoseHold = 0;

    [Header("Effects")]
    public ParticleSystem LimbAlignedSystem;
    public ParticleSystem PoseAlignedSystem;
    public ParticleSystem PoseBeingHeldSystem;
    public ParticleSystem RainSystem;


    Material coachMeshMat;
    Color coachMeshStartColor;

    /// <summary>
    /// Count of plants planted so far; it picks the next prefab and the forest offset.
    /// </summary>
    int PoseIndex = 0;

    void PlantNewPosePlant()
    {
        // Wraps around the prefab list, so with three prefabs the fourth plant reuses prefab 0.
        PosePlant plant = Instantiate(PosePlants[PoseIndex % PosePlants.Length]);
        plant.transform.SetParent(TreeGrowthParent);
        plant.transform.localPosition = Vector3.zero;
        CurrentTree = plant;
        PoseIndex++;
    }

    void Start()
    {
        // Must run before the trigger below because it sets CurrentTree.
        PlantNewPosePlant();

        CoachPoseAnimator.SetTrigger(CurrentTree.PoseString);


        SkinnedMeshRenderer[] renderers = CoachMeshParent.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach(SkinnedMeshRenderer renderer in renderers)
        {
            // The first renderer's material is copied once and every slot of every renderer gets
            // that copy, so one color write on coachMeshMat fades the whole coach.
            if (coachMeshMat == null)
            {
                coachMeshMat = Instantiate(renderer.material);
            }
            Material[] materials = renderer.materials;
            Material[] sharedMaterials = renderer.sharedMaterials;

            for (int i = 0; i < renderer.materials.Length; i++)
            {
                materials[i] = coachMeshMat;
            }

            Debug.Log(renderer.gameObject.name + "Material length: " + renderer.materials.Length);
            Debug.Log(renderer.gameObject.name + "S Material length: " + renderer.sharedMaterials.Length);

            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                sharedMaterials[i] = coachMeshMat;
            }

            renderer.materials = materials;
            renderer.sharedMaterials = sharedMaterials;
        
        }

        // Needs at least one SkinnedMeshRenderer under CoachMeshParent, or coachMeshMat is still
        // null here.
        coachMeshStartColor = coachMeshMat.color;


        PoseBody.PoseAlignedEvent += PoseAligned;
        PoseBody.PoseAlignmentBrokenEvent += PoseBroken;
        PoseBody.LimbAlignedEvent += LimbAligned;
    }

    private void LimbAligned(Vector2 start, Vector2 end, BodyPart p)
    {

        LimbAlignedSystem.transform.parent.position = start;
        Vector2 diff = end - start;
        // Points the effect parent along the limb using the atan2 angle plus 180 degrees; a limb
        // running straight right (diff 1,0) gives 180. The x scale then stretches it to the limb
        // length.
        LimbAlignedSystem.transform.parent.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg + 180);
        LimbAlignedSystem.transform.parent.localScale = new Vector3(diff.magnitude, 1, 1);
        LimbAlignedSystem.Play();
    }

    /// <summary>
    /// Set when the hold finishes; while true, the alignment handlers and the hold timer in Update
    /// do nothing.
    /// </summary>
    bool PoseComplete = false;

    void PoseAligned()
    {
        if (PoseComplete)
        {
            return;
        }
        Pose_Guidance.text = "Great Job!\nNow Hold!";
        PoseBeingHeldSystem.Play();
        RainSystem.Play();

        // Stopping the running fade first keeps two fades from writing the alpha at once.
        if(FadePoseVisualRoutine != null) StopCoroutine(FadePoseVisualRoutine);
        FadePoseVisualRoutine = StartCoroutine(FadePoseVisuals(1, 0, 0.6f));
    }

    void PoseBroken()
    {
        if (PoseComplete)
        {
            return;
        }

        Pose_Guidance.text = "Match the Pose!";
        PoseBeingHeldSystem.Stop();
        RainSystem.Stop();

        if (FadePoseVisualRoutine != null) StopCoroutine(FadePoseVisualRoutine);
        FadePoseVisualRoutine = StartCoroutine(FadePoseVisuals(0, 1, 0.6f));
    }

    void Update()
    {
        if (PoseBody.PoseIsAligned && !PoseComplete)
        {
            CurrentPoseHold += Time.deltaTime;
            CurrentPoseHold = Mathf.Clamp(CurrentPoseHold, 0, PoseHoldTime);
            // With PoseHoldTime 5 and 2.3 s held, the text shows ceil(2.7) = 3, the circle fills
            // 0.54 and the plant scales to 0.46 of MaxTreeScale.
            CountdownText.text = Mathf.CeilToInt(PoseHoldTime - CurrentPoseHold).ToString();
            CountdownCircle.fillAmount = ((PoseHoldTime - CurrentPoseHold) / PoseHoldTime);

            float normalizedScaleValue = (CurrentPoseHold / PoseHoldTime);
            CurrentTree.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * MaxTreeScale, normalizedScaleValue);

            // The clamp above makes this reach exactly 1 once the hold time is met.
            if (normalizedScaleValue >= 1)
            {
                PoseCompleted();
            }
        }
    }

    void PoseCompleted()
    {
        if (!PoseComplete)
        {
            StartCoroutine(CompletionRoutine());
        }
        PoseComplete = true;
    }

    IEnumerator CompletionRoutine()
    {
        PoseInformationGroup.DOFade(0, 0.2f);
        CongratulationsGroup.DOFade(1, 0.4f);

        PoseBeingHeldSystem.Stop();
        RainSystem.Stop();

        PoseAlignedSystem.Play();

        if (FadePoseVisualRoutine != null) StopCoroutine(FadePoseVisualRoutine);
        FadePoseVisualRoutine = StartCoroutine(FadePoseVisuals(1, 0, 0.6f));

        yield return new WaitForSeconds(3);

        CongratulationsGroup.DOFade(0, 0.4f);
        yield return new WaitForSeconds(0.6f);
        CurrentTree.transform.SetParent(ForestParent);
        // PoseIndex already counts the plant being moved, so plants go to x = -1, +2, -3 and so
        // on, alternating sides and spreading out.
        CurrentTree.transform.DOLocalMove(Vector3.right * PoseIndex * (PoseIndex%2==0 ? 1 : -1), 1);
        yield return new WaitForSeconds(1.5f);
        PoseInformationGroup.DOFade(1, 0.2f);
        CountdownText.text = PoseHoldTime.ToString(CultureInfo.CurrentCulture);

        PlantNewPosePlant();

        CoachPoseAnimator.SetTrigger(CurrentTree.PoseString);

        if (FadePoseVisualRoutine != null) StopCoroutine(FadePoseVisualRoutine);
        FadePoseVisualRoutine = StartCoroutine(FadePoseVisuals(0, 1, 0.6f));
        yield return new WaitForSeconds(0.6f);

        // Cleared only after the fade-in wait, so alignment during the transition neither grows
        // the new plant nor changes the guidance.
        CurrentPoseHold = 0;
        PoseComplete = false;
    }

    Coroutine FadePoseVisualRoutine;

    IEnumerator FadePoseVisuals(float startAlpha, float targetAlpha, float duration)
    {
        LineRenderer[] BodyLines = PoseBody.GetComponentsInChildren<LineRenderer>();
        float startTime = Time.time;
        // The fade starts from the first line's current alpha, so an interrupted fade continues
        // from where it stopped; at least one LineRenderer must exist.
        startAlpha = BodyLines[0].startColor.a;

        while (Time.time - startTime < duration)
        {
            float normalizedValue = (Time.time - startTime) / duration;
            foreach(LineRenderer line in BodyLines)
            {
                Color lineColor = line.startColor;
                lineColor.a = Mathf.Lerp(startAlpha, targetAlpha, normalizedValue);
                line.startColor = lineColor;
                line.endColor = lineColor;

                Color coachColor = coachMeshStartColor;
                // Coach alpha moves from its starting alpha toward targetAlpha times that alpha,
                // so a target of 0 hides the coach.
                coachColor.a = Mathf.Lerp(coachMeshStartColor.a, targetAlpha * coachMeshStartColor.a, normalizedValue);
                coachMeshMat.color = coachColor;
            }
            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }

    public void Exit()
    {
        Application.Quit();
    }
}
