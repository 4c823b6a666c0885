/*
 * Schedules in-game text and voice messages against an activity timer; the owner calls Update
 * every frame with the frame's delta time. The constructor turns the timer's goal into a queue of
 * encouragement times. Each Update fires milestone messages, then ages and prunes candidate
 * messages supplied by derived classes, then, once the next queued time is reached and nothing is
 * on screen, shows the highest-priority candidate or a built-in default. Shown messages are
 * recorded by ID so they are not offered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.InGameUI;
using UnityEngine;
using General.Extensions;
using Activity;
using Activity.General;

public class TimerMessageManager
{
    /// <summary>
    /// Controls which messages can be displayed
    /// </summary>
    protected virtual bool CanShowEncouragementMessage => true;
    
    /// <summary>
    /// Controls which messages can be displayed
    /// </summary>
    protected virtual bool CanShowTimerMessages => true;

    private readonly BaseActivityController _context;
    private readonly ActivityTimer _activityTimer;

    private const string HalfTimeKey = "InGameMessages/HalfTime";
    private bool _hasShownHalfTime;
    private const string OneMinTimeKey = "InGameMessages/OneMinLeft";
    private bool _hasShownOneMin;
    private const string AlmostThereKey = "InGameMessages/AlmostThere";
    private bool _hasShownAlmostThere;
    private const float AlmostThereTime = 30f;

    private TimeSpan FirstMessageTime => TimeSpan.FromMinutes(0.5f);
    private readonly TimeSpan SecondMessageTime = TimeSpan.FromMinutes(1.5f);
    
    private const int MaxNumEncouragementMessages = 7;
    private readonly TimeSpan TimeBetweenMessages = TimeSpan.FromMinutes(1.5f);
    /// <summary>
    /// Due times in ascending order, read from the front by CheckForEncouragementMessage; only the
    /// constructor fills it.
    /// </summary>
    private readonly Queue<TimeSpan> _encouragementMessageTimes = new Queue<TimeSpan>();
    
    private TimeSpan MinDurationForEncouragementMessages => TimeSpan.FromMinutes(2);
    private TimeSpan MinDurationForHalfTimeTrigger => TimeSpan.FromMinutes(2);
    private TimeSpan MinDurationForOneMinTrigger => TimeSpan.FromMinutes(4);
    
    private TimeSpan HalfTimeTrigger => _activityTimer.TimeGoal / 2;
    private TimeSpan OneMinuteRemainingTrigger => _activityTimer.TimeGoal - TimeSpan.FromMinutes(1);
    private TimeSpan AlmostThereTrigger => _activityTimer.TimeGoal - TimeSpan.FromSeconds(30);

    /// <summary>
    /// Each pending candidate moves the next due time this many seconds earlier.
    /// </summary>
    private const float TimeBufferPerMessage = 5f;

    private const string GreatStartID = "GreatStart";
    private const string GreatStart1Message = "GreatStart1";
    private const string GreatStart2Message = "GreatStart2";
    private const string GreatStart3Message = "GreatStart3";

    private const string StarsID = "NumStars";

    private const string DoingGreatID = "DoingGreat";

    private const string KeepItUpID = "KeepItUp";

    private const string GreatEffortID = "GreatEffort";

    private const string GoingStrongID = "GoingStrong";

    private const string EnjoyViewsID = "EnjoyViews";

    private const string RememberToBreatheID = "RememberToBreathe";

    /// <summary>
    /// Candidates from derived classes, at most one per ID; aged and pruned every Update and
    /// discarded whenever an encouragement message is shown.
    /// </summary>
    private List<EncouragementMessage> _possibleEncouragementMessages = new List<EncouragementMessage>();
    /// <summary>
    /// Every encouragement message shown, defaults included; milestone messages are not recorded
    /// here.
    /// </summary>
    private readonly List<EncouragementMessage> _usedMessages = new List<EncouragementMessage>();

    public TimerMessageManager(BaseActivityController context, ActivityTimer activityTimer)
    {
        _context = context;
        _activityTimer = activityTimer;

        // The due-time queue is built only here, from the goal the timer has at construction.
        CreateEncouragementMessageTimestamps(activityTimer.TimeGoal);
    }

    public virtual void Update(float deltaTime)
    {
        // Candidates are aged and expired ones removed before the due check, so an expired
        // candidate neither shifts the due time nor gets picked.
        UpdateTimerMessages();
        UpdateEncouragementMessages(deltaTime);
        CheckForEncouragementMessage();
    }

    private void CreateEncouragementMessageTimestamps(TimeSpan timeOfPlay)
    {
        // Goals under two minutes get no encouragement messages.
        if (timeOfPlay < MinDurationForEncouragementMessages)
            return;
        
        var possibleTimestamps = GetPossibleTimeTriggers(timeOfPlay);

        // E.g. a 5-minute goal gives triggers 4:30, 2:30 and 4:00 and queues 0:30, 1:30 and 3:00;
        // 4:30 is skipped as it equals the almost-there trigger, and 6:00 ends the loop.
        var messageTime = FirstMessageTime;
        AddEncouragementMessageToQueue(messageTime, possibleTimestamps);
        
        messageTime = SecondMessageTime;

        // The cap counts queued times, so skipped times use no slot; a 20-minute goal stops after
        // 0:30, 1:30, 3:00 and so on up to 9:00, seven in all.
        while(messageTime < timeOfPlay && _encouragementMessageTimes.Count < MaxNumEncouragementMessages)
        {
            AddEncouragementMessageToQueue(messageTime, possibleTimestamps);
            messageTime += TimeBetweenMessages;
        }
    }

    private List<TimeSpan> GetPossibleTimeTriggers(TimeSpan timeOfPlay)
    {
        // The almost-there trigger is always present; half-time and one-minute triggers only for
        // goals long enough for UpdateTimerMessages to fire them.
        var timeTriggers = new List<TimeSpan>{AlmostThereTrigger};
            
        if (timeOfPlay >= MinDurationForHalfTimeTrigger)
            timeTriggers.Add(HalfTimeTrigger);
            
        if (timeOfPlay >= MinDurationForOneMinTrigger)
            timeTriggers.Add(OneMinuteRemainingTrigger);

        return timeTriggers;
    }

    private void AddEncouragementMessageToQueue(TimeSpan messageTime, List<TimeSpan> timeTriggers)
    {
        // Only an exact match with a milestone time is skipped; with a 2-minute goal the triggers
        // are 1:30 and 1:00, so only 0:30 is queued.
        if (timeTriggers.Contains(messageTime))
            return;
            
        if (messageTime > AlmostThereTrigger)
            return;
            
        _encouragementMessageTimes.Enqueue(messageTime);
        
    }

    public void ShowMessageImmediately(InGameMessage message)
    {
        _context.InGameMessageSystem.AddMessageToQueue(message);
    }

	//Show specific timer messages

    private void UpdateTimerMessages()
    {
        if (!_activityTimer.HasTimeGoal)
            return;

        // The else-if chain fires at most one milestone per call, and a later milestone isn't
        // checked until earlier eligible ones have fired; a milestone whose minimum goal isn't met
        // is passed over.
        if (!_hasShownHalfTime && _activityTimer.TimeGoal >= MinDurationForHalfTimeTrigger)
        {
            if (_activityTimer.TimeElapsed > HalfTimeTrigger)
            {
                // The flag is set before the permission check, so a suppressed milestone is used
                // up and won't fire later.
                _hasShownHalfTime = true;

                if (!CanShowTimerMessages)
                    return;

                _context.InGameMessageSystem.AddMessageToQueue(new InGameMessage(HalfTimeKey.GetLocalizedText(), false, false, 5f));
                _context.VoiceChannel?.TryPlay(HalfTimeKey);
                return;
            }

        }
        else if (!_hasShownOneMin && _activityTimer.TimeGoal >= MinDurationForOneMinTrigger)
        {
            if (_activityTimer.TimeElapsed > OneMinuteRemainingTrigger)
            {
                _hasShownOneMin = true;

                if (!CanShowTimerMessages)
                    return;

                _context.InGameMessageSystem.AddMessageToQueue(new InGameMessage(OneMinTimeKey.GetLocalizedText(), false, false, 5f));
                _context.VoiceChannel?.TryPlay(OneMinTimeKey);
                return;
            }
        }
        else if (!_hasShownAlmostThere && _activityTimer.TimeElapsed > AlmostThereTrigger)
        {
            _hasShownAlmostThere = true;

            if (!CanShowTimerMessages)
                return;

            _context.InGameMessageSystem.AddMessageToQueue(new InGameMessage(AlmostThereKey.GetLocalizedText(), true, false, 5f));
            _context.VoiceChannel?.TryPlay(AlmostThereKey);

        }
    }

    private void UpdateEncouragementMessages(float deltaTime)
    {
        foreach (var possibleMessage in _possibleEncouragementMessages)
        {
            possibleMessage.UpdateLifetime(deltaTime);
        }

        // A new list replaces the old one, leaving out candidates whose lifetime has expired.
        _possibleEncouragementMessages = _possibleEncouragementMessages.Where(p => !p.Expired).ToList();
    }

    private void CheckForEncouragementMessage()
    {
        if (_encouragementMessageTimes.Count <= 0)
            return;

        if (!CanShowEncouragementMessage)
            return;

        // At most one due time is consumed per call, and none while a message is on screen.
        if (_context.InGameMessageSystem.IsMessageCurrentlyDisplayed)
            return;

        var timeForMessage = _encouragementMessageTimes.Peek();
        // E.g. next time 3:00 with two candidates pending: 3:00 minus 10 s is 2:50, so a message
        // shows once elapsed time passes 2:50.
        timeForMessage -= TimeSpan.FromSeconds(TimeBufferPerMessage * _possibleEncouragementMessages.Count);

        if (_activityTimer.TimeElapsed > timeForMessage)
        {
            // Highest Priority wins; OrderByDescending is stable, so ties go to the candidate
            // earliest in the list. With no candidates a default is built.
            var messageToShow = _possibleEncouragementMessages.Count > 0 
                ? _possibleEncouragementMessages.OrderByDescending(m => m.Priority).First()
                : GetDefaultMessage();

            ShowEncouragementMessage(messageToShow);

            _encouragementMessageTimes.Dequeue();
        }
    }

    private void ShowEncouragementMessage(EncouragementMessage message)
    {
        _context.InGameMessageSystem.AddMessageToQueue(new InGameMessage(message.Message, true, false, 5f));
        _context.VoiceChannel?.TryPlay(message.NarratorKey);
        _usedMessages.Add(message);
        // Showing any message clears all pending candidates, so derived classes must add them
        // again for later times.
        _possibleEncouragementMessages = new List<EncouragementMessage>();
    }

	//Possible Encouragement Messages that the derived activity can use
    protected void AddEncouragementMessage(EncouragementMessage message)
    {
        // A used ID is ignored; a pending ID is replaced in place, keeping its list position, so
        // each ID stays unique.
        if (HasMessageBeenUsed(message.ID))
            return;

        for (var i = 0; i < _possibleEncouragementMessages.Count; i++)
        {
            if (_possibleEncouragementMessages[i].ID == message.ID)
            {
                _possibleEncouragementMessages[i] = message;
                return;
            }
        }

        _possibleEncouragementMessages.Add(message);
    }
    
    protected void RemoveEncouragementMessage(string messageID)
    {
        // A used ID can't be pending, since adding it is refused and showing clears the list.
        if (HasMessageBeenUsed(messageID))
            return;

        var matchingMessage = _possibleEncouragementMessages.FirstOrDefault(m => m.ID == messageID);

        if (matchingMessage == null)
            return;
        
        _possibleEncouragementMessages.Remove(matchingMessage);
    }

    private bool HasMessageBeenUsed(string messageID)
    {
        return _usedMessages.Any(m => m.ID == messageID);
    }

	// Messages that are Available
	protected string GetKeyForID(string ID)
    {
        // E.g. "KeepItUp" becomes "InGameMessages/KeepItUp", the same prefix the milestone keys
        // use.
        return $"InGameMessages/{ID}";
    }

    private string GetRandomGreatStartKey()
    {
        var messageKeys = new List<string>
        {
            GreatStart1Message, 
            GreatStart2Message, 
            GreatStart3Message
        };

        // The int overload of Random.Range excludes its upper bound, giving index 0, 1 or 2.
        return messageKeys[UnityEngine.Random.Range(0, messageKeys.Count)];
    }

    private EncouragementMessage GreatStartMessage
    {
        get
        {
            var key = GetKeyForID(GetRandomGreatStartKey());
            // Each read draws a new key, but the ID is fixed, so it is tracked as one message.
            return new EncouragementMessage(GreatStartID, key.GetLocalizedText(), 1, TimeSpan.Zero, key);
        }
    }
    
    private EncouragementMessage StarsMessage(int numStars)
    {
        // The localized text is a format string with the star count in slot 0; this is the only
        // default built with no narrator key.
        return new EncouragementMessage(StarsID, string.Format(GetKeyForID(StarsID).GetLocalizedText(), numStars), 1, TimeSpan.Zero, null);
    }

    private EncouragementMessage DoingGreatMessage =>
        new EncouragementMessage(DoingGreatID, GetKeyForID(DoingGreatID).GetLocalizedText(), 1, TimeSpan.Zero, GetKeyForID(DoingGreatID));

    private EncouragementMessage KeepItUpMessage =>
        new EncouragementMessage(KeepItUpID, GetKeyForID(KeepItUpID).GetLocalizedText(), 1, TimeSpan.Zero, GetKeyForID(KeepItUpID));
    
    private EncouragementMessage GreatEffortMessage =>
        new EncouragementMessage(GreatEffortID, GetKeyForID(GreatEffortID).GetLocalizedText(), 1, TimeSpan.Zero, GetKeyForID(GreatEffortID));

    private EncouragementMessage GoingStrongMessage =>
        new EncouragementMessage(GoingStrongID, GetKeyForID(GoingStrongID).GetLocalizedText(), 1, TimeSpan.Zero, GetKeyForID(GoingStrongID));

    private EncouragementMessage EnjoyViewsMessage =>
        new EncouragementMessage(EnjoyViewsID, GetKeyForID(EnjoyViewsID).GetLocalizedText(), 1, TimeSpan.Zero, GetKeyForID(EnjoyViewsID));

    private EncouragementMessage RememberToBreatheMessage =>
        new EncouragementMessage(RememberToBreatheID, GetKeyForID(RememberToBreatheID).GetLocalizedText(), 1, TimeSpan.Zero, GetKeyForID(RememberToBreatheID));
    
    private EncouragementMessage GetDefaultMessage()
    {
		// Use GreatStartMessage for First Message
        if (_usedMessages.Count == 0)
        {
            return GreatStartMessage;
        }

        var possibleMessages = new List<EncouragementMessage>();

		//Display the star rating once it reaches three stars
        if (!HasMessageBeenUsed(StarsID) && _context.ScoreManager.FiveStarScore >= 3)
        {
            possibleMessages.Add(StarsMessage(Mathf.FloorToInt(_context.ScoreManager.FiveStarScore)));
        }
		//Display normal Encouragement Messages that have not been used before
        else
        {
            // Each regular message is offered at most once per manager; the getters build a fresh
            // message on each read just to get its ID.
            if (!HasMessageBeenUsed(DoingGreatMessage.ID))
            {
                possibleMessages.Add(DoingGreatMessage);
            }

            if (!HasMessageBeenUsed(KeepItUpMessage.ID))
            {
                possibleMessages.Add(KeepItUpMessage);
            }
            
            if (!HasMessageBeenUsed(GreatEffortMessage.ID))
            {
                possibleMessages.Add(GreatEffortMessage);
            }

            if (!HasMessageBeenUsed(GoingStrongMessage.ID))
            {
                possibleMessages.Add(GoingStrongMessage);
            }
            
            if (!HasMessageBeenUsed(EnjoyViewsMessage.ID))
            {
                possibleMessages.Add(EnjoyViewsMessage);
            }
            
            if (!HasMessageBeenUsed(RememberToBreatheMessage.ID))
            {
                possibleMessages.Add(RememberToBreatheMessage);
            }
        }

        // Picks uniformly among the remaining options.
        return possibleMessages[UnityEngine.Random.Range(0, possibleMessages.Count)];
    }
}
