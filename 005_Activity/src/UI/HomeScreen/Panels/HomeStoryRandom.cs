using System;

namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// One source of the dice the home screen rolls, which a test can pin.
  /// </summary>
  public static class HomeStoryRandom
  {
    private static readonly Random Shared = new Random();

    /// <summary>Set by a test to pick which row a roll lands on.</summary>
    private static Func<int, int> _pickForTests;

    /// <summary>A uniform index into <paramref name="count"/> items.</summary>
    public static int Pick(int count)
    {
      // A count of 0 also returns 0, so a caller with an empty list must not use the result as an
      // index.
      if (count <= 1) return 0;
      // A test's pick is clamped into range, so a stub returning 7 for 3 items lands on index 2.
      return _pickForTests != null ? Math.Clamp(_pickForTests(count), 0, count - 1) : Shared.Next(count);
    }

    public static void PickForTests(Func<int, int> pick) => _pickForTests = pick;
  }
}
