/*
 * Switches between a photo camera view and a research panel, and takes photos. SetCamState raises
 * or lowers a virtual camera's priority and cross-fades the two UI groups. TakePicture renders the
 * main camera with a layer mask into a pooled polaroid and box-casts across the view to notify
 * photographable objects. It then flashes the screen and files the polaroid into a deck.
 */
using Cinemachine;
using UnityEngine;
using DG.Tweening;
using General.Extensions;

namespace Activity.Diving {
public class ResearchCam : global::General.ValvotixMonoBehaviour {
    [SerializeField]
    private CinemachineVirtualCamera _photoCam;

    [SerializeField]
    private CanvasGroup _cameraUIGroup;
    [SerializeField]
    private CanvasGroup _researchPanelUIGroup;

    [SerializeField]
    private UnityEngine.UI.Image _camFlash;

    [SerializeField]
    private Polaroid _polaroidPrefab;
    [SerializeField]
    private RectTransform _polaroidDeckTransform;
    [SerializeField]
    private LayerMask _pictureMask;

    private bool _camState;

    protected override void Awake() {
        base.Awake();
        // SetCamState returns early when the state is unchanged, so this call on the initial state
        // does nothing to the camera or the UI.
        SetCamState(_camState);
    }

    public void SetCamState(bool state) {
        if(state == _camState) return;
        if(state) {
            _photoCam.Priority = 2;
            _cameraUIGroup.DOFade(1f, 0.3f).SetDelay(0.3f).SetEase(Ease.Linear);
            _researchPanelUIGroup.DOFade(0f, 0.3f).SetEase(Ease.InQuint);
        } else {
            _photoCam.Priority = 0;
            _researchPanelUIGroup.DOFade(1f, 0.3f).SetDelay(0.3f).SetEase(Ease.Linear);
            _cameraUIGroup.DOFade(0f, 0.3f).SetEase(Ease.InQuint);
        }
        _camState = state;
    }

    private void Update() {
    }
    public void TakePicture() {
        Debug.Log("Saving current camera visual to polaroid.");
        Polaroid p = ObjectPoolGOExtensions.GetPooledObject(_polaroidPrefab.gameObject, false).GetComponent<Polaroid>();
        // The culling mask is swapped only for the capture and put back straight after, so the
        // normal view keeps its layers.
        var initMask = Camera.main.cullingMask;
        Camera.main.cullingMask = _pictureMask;
        p.CaptureCamera(Camera.main);
        Camera.main.cullingMask = initMask;


        // These sample the screen's (0,0) and (width, height) corners one unit in front of the
        // camera, converted to camera space to give the view's width and height at that depth.
        Vector3 topLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 1f));
        Vector3 botRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 1f));
        topLeft = Camera.main.transform.InverseTransformPoint(topLeft);
        botRight = Camera.main.transform.InverseTransformPoint(botRight);

        Vector3 ext = botRight - topLeft;
        // The box's half extents match that view size, so the cast sweeps the frame's footprint up
        // to 100 units forward.
        RaycastHit[] cast = Physics.BoxCastAll(Camera.main.transform.position, new Vector3(ext.x / 2f, ext.y / 2f, 1f), Camera.main.transform.forward, Camera.main.transform.rotation, 100f);
        Debug.Log("TAKING A PHOTO");
        foreach(RaycastHit ray in cast) {
            Debug.Log("Hit: " + ray.transform.gameObject);
            Photographable pho = ray.collider.gameObject.GetComponentInParent<Photographable>();
            if(pho != null) {
                Debug.Log("We photographed: " + pho.SubjectName);
                pho.Photographed();
            }
        }

        float flashDuration = 0.1f;
        _camFlash.DOFade(1f, flashDuration);
        _camFlash.DOFade(0f, 0.4f).SetDelay(flashDuration);

        p.transform.SetParent(_polaroidDeckTransform);
        p.transform.localScale = Vector3.one;
        p.transform.localRotation = Quaternion.identity;
        p.transform.localPosition = Vector3.zero;
    }
}
}
