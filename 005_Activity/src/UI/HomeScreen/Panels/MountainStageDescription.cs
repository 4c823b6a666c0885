namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// What the mountain window says about the card it is showing: which one, where it sits in the
  /// list, how far into it the user is, and whose progress it is showing.
  /// </summary>
  public static class MountainStageDescription
  {
    public readonly struct Card
    {
      public string Peak { get; }
      public string Location { get; }

      /// <summary>Where this card sits in the list the user climbed.</summary>
      public int Number { get; }
      public int OfPeaks { get; }

      /// <summary>The minutes the whole climb carries.</summary>
      public int ClimbMinutes { get; }

      /// <summary>The minutes behind them in this climb.</summary>
      public int ClimbedMinutes { get; }

      /// <summary>What is left before the next camp; <c>null</c> once every camp is behind them.</summary>
      public int? ToNextCamp { get; }

      public bool IsComplete { get; }

      /// <summary>
      /// True when this is the climb the user is presently walking, rather than one they
      /// finished earlier and come back to.
      /// </summary>
      public bool IsCurrentClimb { get; }

      public Card(
        string peak,
        string location,
        int number,
        int ofPeaks,
        int climbedMinutes,
        int climbMinutes,
        int? toNextCamp,
        bool isComplete,
        bool isCurrentClimb)
      {
        Peak = peak;
        Location = location;
        Number = number;
        OfPeaks = ofPeaks;
        ClimbedMinutes = climbedMinutes;
        ClimbMinutes = climbMinutes;
        ToNextCamp = toNextCamp;
        IsComplete = isComplete;
        IsCurrentClimb = isCurrentClimb;
      }
    }

    public static string Panel(Card card)
    {
      // Without a peak name there is no card to describe, and an empty string is returned rather
      // than a sentence.
      if (string.IsNullOrEmpty(card.Peak)) return string.Empty;

      var named = string.IsNullOrEmpty(card.Location) ? "" : $" in {card.Location}";

      // The position is left out when OfPeaks is zero or less, so an empty list never reads "peak
      // 1 of 0".
      var where = card.OfPeaks > 0 ? $", peak {card.Number} of {card.OfPeaks}" : "";

      return StageDescriptionText.Sentences(
        $"Showing the mountain card for {card.Peak}{named}{where}",
        Progress(card),
        Whose(card));
    }

    private static string Progress(Card card)
    {
      // A finished climb reports only its total, whatever ClimbedMinutes and ToNextCamp hold.
      if (card.IsComplete)
        return $"The whole climb is done - {StageDescriptionText.Minutes(card.ClimbMinutes)} " +
               "of exercise";

      var total = StageDescriptionText.Minutes(card.ClimbMinutes);
      // Not clamped: if climbed exceeds the total on an unfinished card, the remainder goes
      // negative.
      var left = StageDescriptionText.Minutes(card.ClimbMinutes - card.ClimbedMinutes);

      // Zero or negative climbed minutes read as not started. For example, 0 of 120 gives "Not
      // started yet, 120 minutes to the summit" if Minutes formats that way.
      var where = card.ClimbedMinutes <= 0
        ? $"Not started yet, {total} to the summit"
        : $"{StageDescriptionText.Minutes(card.ClimbedMinutes)} climbed of {total}, " +
          $"{left} to the summit";

      // A null ToNextCamp means every camp is passed. Zero is still a value and is reported as
      // zero to go.
      return card.ToNextCamp is { } toNextCamp
        ? $"{where}, and {StageDescriptionText.Minutes(toNextCamp)} to the next camp"
        : $"{where}, with every camp behind them";
    }

    private static string Whose(Card card) => card.IsCurrentClimb
      ? "This is the climb in progress"
      : "The user has walked the card back to a mountain they finished earlier - their current " +
        "climb is a different one";
  }
}
