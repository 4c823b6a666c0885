/*
 * One objective entry in a list, with a name, an optional image and an "x of y" counter.
 * IncrementObjectiveCompleted counts progress until the target is reached, then marks the
 * objective complete, shows the completed image and raises ObjectiveCompleteEvent once.
 */
using UnityEngine;
using UnityEngine.UI;
using General.Attributes;
using System;

public class ObjectiveNote : General.ValvotixMonoBehaviour
{
	[SerializeField] Text _objectiveNameText;
	[SerializeField] Text _objectiveCompletionText;
	[SerializeField] Image _objectiveImage;
	[SerializeField] Image _completedImage;
	int _objectivesComplete;
	private int _objectiveMax = 10;
	bool _objectiveCompleted;
	public Action<ObjectiveNote> ObjectiveCompleteEvent = (ObjectiveNote on) => {};
	
	public void SetObjectiveInformation(string objective, int objectiveCount, Sprite objectiveImage)
	{
		_objectiveNameText.text = objective;
		_objectiveMax = objectiveCount;
		_objectiveImage.sprite = objectiveImage;

		// A count of zero hides the counter; the first increment then completes the objective,
		// since 1 >= 0.
		if (_objectiveMax == 0) 
			_objectiveCompletionText.gameObject.SetActive(false);
		else
			_objectiveCompletionText.gameObject.SetActive(true);
		
		if (objectiveImage == null)
			_objectiveImage.gameObject.SetActive(false);
		else
			_objectiveImage.gameObject.SetActive(true);

		UpdateObjectiveText();
	}

	public void IncrementObjectiveCompleted()
	{
		if (_objectiveCompleted)
			return;
		
		_objectivesComplete++;
		
		// With a target of 3, the third call completes it, fires the event and leaves the text at
		// "3 of 3"; later calls return early.
		if (_objectivesComplete >= _objectiveMax)
		{
			CompleteObjective();
			ObjectiveCompleteEvent.Invoke(this);
		}
		
		UpdateObjectiveText();
	}

	public void CompleteObjective()
	{
		_objectiveCompleted = true;
		_completedImage.gameObject.SetActive(true);
	}

	void UpdateObjectiveText() => _objectiveCompletionText.text = _objectivesComplete.ToString() + " of " + _objectiveMax.ToString();
}
