/*
 * An immutable value that pairs a module with two counts and a last-played time, all set once
 * through the constructor and never validated or changed afterwards.
 */
using System;
using General.Configuration;
using General.Globals;
using UI.General;

namespace General.PlayHistory
{
    public readonly struct ActivityPlay
    {
        public ModuleType Module { get; }
        public int Minutes { get; }
        public int Sessions { get; }
        public DateTime LastPlayed { get; }

        public ActivityPlay(ModuleType module, int minutes, int sessions, DateTime lastPlayed)
        {
            Module = module;
            Minutes = minutes;
            Sessions = sessions;
            LastPlayed = lastPlayed;
        }
    }
}
