/*
 * Tests of the player's saves and settings: user save data written and read back after a restart,
 * the choice between the local save and the portal's on sign-in, encrypted settings and remembered
 * logins, pain logs on a change of user, and each player's language. A module initializer gives
 * the run its own data folder. Each test restarts the game and deletes the settings key group, so
 * it starts signed out. Restart, PortalUser and LogIn are internal static helpers;
 * CoreGlobalsTests uses them too.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using General;
using General.Configuration;
using General.Globals;
using General.Localization;
using General.Save;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The player's saves and settings: written, kept over a restart of the game, and reconciled with the portal's copy.
    /// </summary>
    [Collection("Engine")]
    public class CoreSaveTests : IDisposable
    {
        /// <summary>
        /// One generator for the whole run; LogIn draws user ids from 1000 to 999999 with it.
        /// </summary>
        private static readonly System.Random Ids = new System.Random();

        // Every test run keeps the game's files in a folder of its own, so no saved user or setting of an earlier run
        // carries over; the build's resources (copied beside the tests from the host example) go in it as in a player.
        [ModuleInitializer]
        internal static void UseFreshStandInFolder()
        {
            // When the root variable is already set, the folder it names is kept and nothing is
            // installed.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_STANDIN_ROOT"))) return;
            // A GUID in "N" format gives a folder name of 32 hex digits without dashes, unique to
            // this run.
            var root = Path.Combine(Path.GetTempPath(), "activity-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_STANDIN_ROOT", root);
            // Runs after the variable is set, so the resources are installed into the new folder.
            Example.GameStart.InstallResources();
        }

        // Each test starts signed out: a token that an earlier test kept would put the game online.
        public CoreSaveTests()
        {
            Restart();
            // Deleting the settings key group removes any stored token, so no test starts online.
            SaveData.GetSystemSaveData().DeleteFileForKeyGroup("AppSettings");
        }

        public void Dispose() => EngineLoop.Reset();

        /// <summary>The game stops and starts again: every object goes and each singleton is made anew on first use.</summary>
        internal static void Restart()
        {
            // Resets the engine, then looks at every type in the assembly of AppSettings. For each
            // one it walks the base chain looking for Singleton<T> where T is the type itself, as
            // with AppSettings : Singleton<AppSettings>, and calls that closed type's static test
            // setup. Open generic types are skipped.
            EngineLoop.Reset();
            foreach (var type in typeof(AppSettings).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                for (var b = type.BaseType; b != null; b = b.BaseType)
                    if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Singleton<>) && b.GetGenericArguments()[0] == type)
                        b.GetMethod(nameof(Singleton<AppSettings>.OneTimeSetupForTest)).Invoke(null, null);
        }

        /// <summary>The portal's answer to a sign-in, as the game turns it into its users.</summary>
        internal static User PortalUser(int id, DateTime lastSyncUtc = default, string saveId = null, string type = "Patient") =>
            new WCFUser
            {
                Id = id, Type = type, Email = $"player{id}@example.org", FirstName = "Ann", AgreedToTermsOfService = true,
                LastUserDataSync = lastSyncUtc, LastUserDataSyncSaveId = saveId,
            }.ConvertToUser();

        internal static User LogIn(User user = null)
        {
            // With no user given, a portal-style user with a random id is made.
            user ??= PortalUser(Ids.Next(1000, 1000000));
            // The user becomes both the logged-in and the playing user; it is returned so tests
            // can compare ids and fields.
            Global.UserSettings.SetLoggedInAndPlayingUser(user);
            return user;
        }

        [Fact]
        public void A_players_save_is_written_and_read_back_after_the_game_restarts()
        {
            User user = LogIn();
            Global.SyncedUserSaveData.Data.RockClimb.SkipTutorial = true;
            Global.SyncedUserSaveData.Data.Slalom.UsedStartPaths.Add(3);
            Global.SyncedUserSaveData.SaveUserSaveData();
            // The save id is kept so that the save read after the restart can be shown to be the
            // same save.
            string saveId = Global.SyncedUserSaveData.Data.SaveId;

            // Everything is torn down, so the user and the save data below come from disk, not
            // from memory.
            Restart();

            Assert.Equal(user.ID, Global.UserSettings.PlayingUser.ID);
            Assert.Equal((user.Email, "Ann"), (Global.UserSettings.PlayingUser.Email, Global.UserSettings.PlayingUser.FirstName));
            UserSaveData data = Global.SyncedUserSaveData.Data;
            Assert.True(data.RockClimb.SkipTutorial);
            Assert.Equal(new[] { 3 }, data.Slalom.UsedStartPaths);
            Assert.Equal(saveId, data.SaveId);
        }

        public enum SyncOutcome { KeepsLocal, TakesRemoteTime, AsksForRemote }

        /// <summary>
        /// Each row gives how many seconds the portal's save is ahead of the local one and whether
        /// it has the same save id. Remote 60 s older is kept locally; 60 s newer with the same id
        /// only takes the remote time; 60 s newer with another id, or equal times with another id,
        /// fetches the portal's copy; 0.5 s newer with another id is kept locally.
        /// </summary>
        [Theory]
        [InlineData(-60, false, SyncOutcome.KeepsLocal)]
        [InlineData(60, true, SyncOutcome.TakesRemoteTime)]
        [InlineData(60, false, SyncOutcome.AsksForRemote)]
        [InlineData(0.5, false, SyncOutcome.KeepsLocal)]
        [InlineData(0, false, SyncOutcome.AsksForRemote)]
        public void On_sign_in_the_newer_save_wins_and_a_save_waits_while_the_portals_copy_is_fetched(double remoteAheadSeconds, bool sameSaveId, SyncOutcome expected)
        {
            User user = LogIn();
            // A token valid for an hour puts the game online, so signing in can reach for the
            // portal's save.
            AppSettings.Instance.ApiToken = "token";
            AppSettings.Instance.ApiTokenExpiry = DateTime.UtcNow.AddHours(1);
            SyncedUserSaveData save = Global.SyncedUserSaveData;
            DateTime local = save.LastModifiedUtc;
            string localId = save.Data.SaveId;
            var asked = 0;
            // Counts only Started statuses; one count means a fetch of the remote save began.
            save.OnRemoteDataSyncing += status => asked += status == SyncStatus.Started ? 1 : 0;
            DateTime remote = local.AddSeconds(remoteAheadSeconds);

            // Same user id with the portal's sync time and save id, which is what triggers the
            // comparison.
            Global.UserSettings.SetPlayingUser(PortalUser(user.ID, remote, sameSaveId ? localId : "other"));

            // Outcome: one fetch started means AsksForRemote; otherwise, if the save now carries
            // the remote time and that time differs from the local one, TakesRemoteTime; else
            // KeepsLocal. When the remote is 0 s ahead, TakesRemoteTime cannot be the result.
            var outcome = asked == 1 ? SyncOutcome.AsksForRemote
                : save.LastModifiedUtc == remote && remote != local ? SyncOutcome.TakesRemoteTime : SyncOutcome.KeepsLocal;
            Assert.Equal(expected, outcome);
            save.SaveUserSaveData();
            // Saving keeps the old save id only while the portal's copy is being fetched; in every
            // other row it must change.
            Assert.Equal(expected == SyncOutcome.AsksForRemote, save.Data.SaveId == localId);
        }

        [Fact]
        public void A_new_player_without_a_save_anywhere_starts_from_an_empty_one_written_at_once()
        {
            User user = LogIn();

            string path = Global.SyncedUserSaveData.SaveDataManager.GetPath(SyncedUserSaveData.UserSaveDataGroup);
            // The save lives under User/<id> in the data folder.
            Assert.Contains(Path.Combine("User", user.ID.ToString()), path);
            // A new user's empty save is on disk straight after sign-in, with a save id already
            // set.
            Assert.True(File.Exists(path));
            Assert.False(string.IsNullOrEmpty(Global.SyncedUserSaveData.Data.SaveId));
        }

        [Fact]
        public void Settings_survive_a_restart_and_the_token_and_names_are_never_stored_unencrypted()
        {
            var system = SaveData.GetSystemSaveData();
            system.DeleteFileForKeyGroup("AppSettings");
            // A token written in plain text, to check that loading settings removes it.
            system.Save("AppSettings", "ApiToken", "old-plain-token");
            Restart();
            AppSettings settings = AppSettings.Instance;
            // After the restart the plain token key is gone, and the defaults are wake word on and
            // email/username/password login.
            Assert.False(system.KeyExists("AppSettings", "ApiToken"));
            Assert.True(settings.WakeWordEnabled);
            Assert.Equal(LoginMode.EmailUsernamePassword, settings.LoginMode);

            settings.MirrorInput = true;
            settings.WakeWordEnabled = false;
            settings.LoginMode = LoginMode.ApiToken;
            settings.SelectedWebcam = "camera 2";
            settings.CurrentUsername = "ann@example.org";
            settings.ApiToken = "secret-token";
            settings.ApiTokenExpiry = DateTime.UtcNow.AddDays(1);
            // Every setting changed above must be read back from disk after this restart.
            Restart();

            settings = AppSettings.Instance;
            Assert.True(settings.MirrorInput);
            Assert.False(settings.WakeWordEnabled);
            Assert.Equal(LoginMode.ApiToken, settings.LoginMode);
            Assert.Equal("camera 2", settings.SelectedWebcam);
            string file = File.ReadAllText(system.GetPath("AppSettings"));
            // The raw settings file holds neither the token nor the username, yet the properties
            // below return both.
            Assert.DoesNotContain("secret-token", file);
            Assert.DoesNotContain("ann@example.org", file);
            Assert.Equal("secret-token", settings.ApiToken);
            Assert.Equal("ann@example.org", settings.CurrentUsername);
            Assert.True(settings.HasValidApiToken);

            // A changed value no longer unprotects: the helper logs it and the player signs in again.
            byte[] blob = Convert.FromBase64String(system.Load<string>("AppSettings", "ApiTokenEncrypted", null));
            // Flips the lowest bit of the last byte of the decoded token, so the stored value no
            // longer decrypts.
            blob[^1] ^= 1;
            system.Save("AppSettings", "ApiTokenEncrypted", Convert.ToBase64String(blob));
            var errors = new System.Collections.Generic.List<string>();
            // Collects error messages only; the handler is removed in finally, so it cannot
            // outlive this test.
            Application.LogCallback keep = (message, _, type) => { if (type == LogType.Error) errors.Add(message); };
            Application.logMessageReceived += keep;
            // After the failed decryption the token reads as an empty string, so the token no
            // longer counts as valid.
            try { Restart(); settings = AppSettings.Instance; Assert.Equal("", settings.ApiToken); }
            finally { Application.logMessageReceived -= keep; }
            Assert.Contains(errors, e => e.StartsWith("Failed to decrypt string"));
            Assert.False(settings.HasValidApiToken);
        }

        [Fact]
        public void A_restored_sign_in_keeps_the_players_profile_edits()
        {
            User user = LogIn();
            // The first restart restores the sign-in from disk; the edit is made to that restored
            // user.
            Restart();

            Global.UserSettings.LoggedInUser.FirstName = "Bea";
            // The edited first name must still be there after a second restart.
            Restart();

            Assert.Equal((user.ID, "Bea"), (Global.UserSettings.LoggedInUser.ID, Global.UserSettings.LoggedInUser.FirstName));
        }

        [Fact]
        public void A_late_pain_log_of_the_previous_player_is_not_taken_for_the_new_ones()
        {
            var replies = new System.Collections.Generic.List<Action<WCF.Status, WCFPainDataResponse>>();
            var saved = 0;
            // Each request callback is stored and reports success. The second argument always
            // returns null, and the third counts saves.
            var pain = new global::General.Pain.PainManager(reply => { replies.Add(reply); return true; }, () => null, _ => saved++);
            pain.HandleUserChanged(PortalUser(1001));
            // Two user changes send two requests; replies[0] answers the first, earlier player's
            // request.
            pain.HandleUserChanged(PortalUser(1002));

            replies[0](WCF.Status.Success, new WCFPainDataResponse
            {
                Data = new[] { new WCFPainData { PainLevel = 8, PainArea = "Knee", DateTimeUTC = DateTime.UtcNow } },
            });

            // Answering that first request late must leave the log empty, the pain level at 0 and
            // nothing saved.
            Assert.Equal((0, 0, 0), (pain.PainLog.Count, pain.CurrentPainLevel, saved));
        }

        [Fact]
        public void Remembered_logins_are_kept_only_encrypted()
        {
            AppSettings settings = AppSettings.Instance;

            // Assigning the list of users stores it at once; AppSettings then holds one encrypted
            // entry.
            UserManager.Users = new[] { new SavedUser { Username = "ann@example.org", Password = "pa55word" } };

            Assert.Single(settings.SavedUsersEncrypted);
            string file = File.ReadAllText(SaveData.GetSystemSaveData().GetPath("AppSettings"));
            // Neither the password nor the username appears in the raw settings file.
            Assert.DoesNotContain("pa55word", file);
            Assert.DoesNotContain("ann@example.org", file);
            Restart();
            SavedUser saved = UserManager.Users.Single();
            // After a restart the username and password decrypt to the values that were set.
            Assert.Equal(("ann@example.org", "pa55word"), (saved.Username, saved.Password));
        }

        [Fact]
        public void A_language_chosen_offline_follows_its_player_to_the_next_sign_in_and_no_one_else()
        {
            User ann = LogIn();
            // The language is changed for the playing user while offline, and it becomes the
            // current language.
            Global.UserSettings.ChangePlayingUserLanguage(Language.French);
            Assert.Equal(Language.French, LanguageSaveData.CurrentLanguage);

            Restart();
            User again = PortalUser(ann.ID);
            // A fresh portal user with the same id is given French when signing in after the
            // restart.
            LogIn(again);
            Assert.Equal(Language.French, again.Language);
            Assert.Equal(Language.French, LanguageSaveData.CurrentLanguage);

            // Signing in another random user brings back English.
            LogIn();
            Assert.Equal(Language.English, LanguageSaveData.CurrentLanguage);
            User third = PortalUser(ann.ID);
            LogIn(third);
            // A later sign-in with the first player's id no longer gets French, which is what the
            // test asserts.
            Assert.Equal(Language.English, third.Language);
        }
    }
}
