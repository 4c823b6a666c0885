/*
 * Counts registered and collected treasure through a static instance, and updates a status text
 * and a banner as treasure is found.
 */
using System.Collections.Generic;
using General.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Diving {
public class TreasureTracker : global::General.ValvotixMonoBehaviour
{
	private readonly Dictionary<Treasure, bool> _allTreasure = new Dictionary<Treasure, bool>();

	private int treasureCollected = 0;
	
	[SerializeField]
	private Text _treasureStatus;

	private static TreasureTracker instance;
	public static TreasureTracker Instance { get { return instance; } }

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public void TrackTreasure(Treasure t)
	{
		_allTreasure.Add(t, t.gameObject);
		UpdateStatus();
	}
	public void CollectTreasure(Treasure t, float duration = 3f, string customMessage = "", string customSubtext = "")
	{
		_allTreasure[t] = true;
		treasureCollected++;

		// Left is registered minus collected. With 5 registered and 2 collected, the subtext reads
		// "3 left to find!".
		int left = _allTreasure.Count - treasureCollected;

		string treasureText = "Treasure Found!";
		string subSubText = ""+left+" left to find!";
		if(left <= 0)
		{
			subSubText = "There's no more to find! Come back tomorrow";
		} 
		// Non-empty custom text replaces the default heading and subtext, including the all-found
		// message.
		if (customMessage != "")
		{
			treasureText = customMessage;
		}
		if(customSubtext != "")
		{
			subSubText = customSubtext;
		}
		Activity.General.BannerNotification.Notify(treasureText, subSubText, duration);
		UpdateStatus();
	}
	private void UpdateStatus() {
		// Update UI
		_treasureStatus.text = treasureCollected + "/" + _allTreasure.Count;
		_treasureStatus.text += "\nTreasure Found";
	}
}
}
