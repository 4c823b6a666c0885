/*
 * Adds objective notes to a panel. It takes a pooled note, parents it under the panel with its
 * local transform reset, fills it in, moves it first among siblings and plays a sound.
 */
using UnityEngine;
using General.Attributes;
using UnityEngine.UI;

public class ObjectivePad : General.ValvotixMonoBehaviour
{
    [SerializeField] ObjectiveNote _objectiveNotePrefab;
    [SerializeField] RectTransform _objectiveNoteRect;
    [SerializeField] AudioSource _objectiveAddedSound;

    public ObjectiveNote AddObjective(string objectiveName, int objectiveAmount = 0, Sprite objectiveVisualHint = null)
    {
        var go = _objectiveNotePrefab.gameObject.GetPooledObject().GetComponent<ObjectiveNote>();
        go.transform.SetParent(_objectiveNoteRect);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        
        go.SetObjectiveInformation(objectiveName, objectiveAmount, objectiveVisualHint);

        go.transform.SetAsFirstSibling();
        
        _objectiveAddedSound.Play();
        // Returned so the caller can advance or complete the note.
        return go;
    }
}
