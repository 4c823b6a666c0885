using System.Collections.Generic;
using GlobalBehaviours;
using General;
using Globals = General.Globals;

namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// The one set of tellers for the whole app.
  ///
  /// A teller counts "news" from its own last answer, so each one has to exist exactly once for
  /// that count to mean anything anywhere.
  /// </summary>
  public static class HomeStoryMemory
  {
    /// One badge teller per panel, since each holds its own dismissals and its own last headline.
    private static readonly Dictionary<HomePanelId, BadgeTileStoryTeller> Badges =
      new Dictionary<HomePanelId, BadgeTileStoryTeller>();

    /// Built lazily, the first time anything asks.
    private static MountainTileStoryTeller _mountain;
    private static ActivityTileStoryTeller _activity;
    private static HomeStoryDiary _diary;
    private static HomeStoryStage _stage;

    /// Whoever is logged in when this was built. The next person must not inherit what the last
    /// one had read or dismissed.
    ///
    /// Re-checked as those are asked for, not when the login happens. Before anyone is logged in
    /// the id is -1, which no real account carries, so an early answer cannot end up shared with a
    /// later account.
    private static int _owner = -1;

    public static MountainTileStoryTeller Mountain
    {
      get
      {
        // The owner is checked before the cached teller is returned, so a teller built for the
        // previous account is dropped first.
        EnsureOwner();
        return _mountain ?? (_mountain = new MountainTileStoryTeller());
      }
    }

    /// <summary>
    /// Which panel takes the stage, and why.
    /// </summary>
    public static HomeStoryStage Stage
    {
      get
      {
        EnsureOwner();
        return _stage ?? (_stage = new HomeStoryStage());
      }
    }

    /// The descent. It shares the diary with the badges.
    ///
    /// It takes the owner, so a diary that outlived the account it was built for is told about it
    /// rather than serving the next one.
    public static ActivityTileStoryTeller Activity
    {
      get
      {
        EnsureOwner();
        // Built with the owner as it stands right after EnsureOwner. The diary is fetched through
        // the property, so settings may not be there yet.
        return _activity ?? (_activity = new ActivityTileStoryTeller(Diary, _owner));
      }
    }

    public static HomeStoryDiary Diary
    {
      get
      {
        // The diary is not cleared by Forget or by a change of owner. Once built, it is the same
        // instance for every later account.
        if (_diary != null) return _diary;

        // Until settings exist there is nowhere to keep the days, so a throwaway diary is handed
        // out and nothing is fixed in.
        if (!Global.HasUserSettings) return new HomeStoryDiary(null, null);

        var settings = Globals.Singleton<AppSettings>.Instance;

        // Stored inside, not copied: days must make it out into the saved settings at once.
        _diary = new HomeStoryDiary(
          settings.HomeStoryDays,
          days => settings.HomeStoryDays = days);

        return _diary;
      }
    }

    /// <summary>Creates the teller for a panel on first use.</summary>
    public static BadgeTileStoryTeller Badge(HomePanelId panel)
    {
      EnsureOwner();

      // At most one teller per panel per owner. Repeated calls hand back the same instance until
      // Forget clears them.
      if (Badges.TryGetValue(panel, out var teller)) return teller;

      teller = new BadgeTileStoryTeller(panel, Diary, _owner);
      Badges[panel] = teller;
      return teller;
    }

    /// Forgets every teller, so the next visit reports from a blank page.
    public static void Forget()
    {
      // The diary and the owner id are left as they are. Only the tellers and the stage are
      // dropped.
      Badges.Clear();
      _mountain = null;
      _activity = null;
      _stage = null;
    }

    /// If who the app is for has changed since this singleton was built, what it had read belongs
    /// to the last user and must not be offered to this one.
    private static void EnsureOwner()
    {
      var current = CurrentOwner;
      // While the same account stays logged in, this returns at once and keeps every cached
      // teller.
      if (current == _owner) return;

      Forget();
      _owner = current;
    }

    private static int CurrentOwner =>
      Global.HasUserSettings ? Global.UserSettings.PlayingUser.ID : -1;
  }
}
