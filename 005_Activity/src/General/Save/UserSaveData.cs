/*
 * Defines the single object that holds a user's saved state; it is written and read as one ES3
 * value and sent to the portal as one serialized payload. Each feature area has its own nested
 * container, and most of them are created with defaults, so a fresh object is usable as is, while
 * Avatar and SaveId start unset. SyncedUserSaveData sets DataVersion, SaveId and
 * FileLastModifiedUtc when it loads and saves. RomSaveContainer adds a lookup by side and range of
 * motion.
 */
using System;
using System.Collections.Generic;
using Activity.Configs;
using General.Avatars;
using General.Globals;
using General.Mountains;
using General.Utilities;
using InAppPurchase;
using Jaltador.Serializable;

namespace General.Save
{
    /// <summary>
    /// Make sure to add new fields to ES3Settings2.ES3Types.cs in our ES3 plugin folder
    /// </summary>
    [Serializable]
    public class UserSaveData
    {
        public static string SchemaVersion => "2.6.0"; // updating this triggers legacy data conversion

        /// <summary>
        /// New objects start at the current version, and SyncedUserSaveData overwrites the stored
        /// value with SchemaVersion after every load.
        /// </summary>
        [ES3Serializable] public string DataVersion = SchemaVersion;
        
        [ES3Serializable] public AvatarSettings Avatar;
        /// <summary>
        /// Replaced by a new GUID on each local save and kept from the server on remote loads.
        /// SyncedUserSaveData compares it to tell apart different saves whose timestamps are close.
        /// </summary>
        [ES3Serializable] public string SaveId;
        [ES3Serializable] public ActivityConfigsSaveData ActivityConfigs = new ActivityConfigsSaveData();
        [ES3Serializable] public AssessmentSaveData Assessment = new AssessmentSaveData();
        [ES3Serializable] public BadgeHistoryContainer Badges = new BadgeHistoryContainer();
        [ES3Serializable] public ChallengeSaveData Challenge = new ChallengeSaveData();
        [ES3Serializable] public GameModeSaveData ModeSelect = new GameModeSaveData();
        [ES3Serializable] public DailyProgram DailyProgram = new DailyProgram();
        [ES3Serializable] public MountainSaveData Mountains = new MountainSaveData();
        [ES3Serializable] public PromoPeriodData PromoPeriod = new PromoPeriodData();
        [ES3Serializable] public RockClimbaveData RockClimb = new RockClimbaveData();
        [ES3Serializable] public SlalomSaveData Slalom = new SlalomSaveData();
        [ES3Serializable] public RomSaveContainer RomData = new RomSaveContainer();
        [ES3Serializable] public UserAppStateData UserAppState = new UserAppStateData();
        [ES3Serializable] public TempleSaveData Temple = new TempleSaveData();
        [ES3Serializable] public AIAgentSaveData AIAgent = new AIAgentSaveData();

        /// <summary>
        /// Still set on each local save by SyncedUserSaveData, although sync decisions use the file
        /// timestamp instead.
        /// </summary>
        [Obsolete] [ES3Serializable] public DateTime FileLastModifiedUtc = DateTime.UtcNow;

        // Nested container classes

        [Serializable]
        public class ActivityConfigsSaveData
        {
            public Dictionary<string, Dictionary<string, int>> Configs = new Dictionary<string, Dictionary<string, int>>();
        }

        [Serializable]
        public class AssessmentSaveData
        {
            public bool IsComplete = false;
            public DateTime IsCompleteDate = DateTime.MinValue;
            public int TimesPostGamePromptSkipped = 0;
            public int LastNumSitToStands = 0;
            public DateTime SkipDate = DateTime.MinValue;
            public bool AssessmentPromptShown = true;
            public int NumSitToStand = 0;
            public AssessmentQuestionnaireResults QuestionnaireResults = null;
        }
        
        [Serializable]
        public class AssessmentQuestionnaireResults
        {
            public WalkFrequency WalkFrequency;
            public WalkAmountPerDay WalkAmountPerDay;
            public HowTheyGetUpFromChair HowTheyGetUpFromChair;
        }

        [Serializable]
        public class ChallengeSaveData
        {
            public Dictionary<string, ChallengeLevelContainer> Levels = new Dictionary<string, ChallengeLevelContainer>();
        }

        [Serializable]
        public class MountainSaveData
        {
            public MountainState CurrentState;
            public List<MountainState> CompletedMountains = new List<MountainState>();
        }

        [Serializable]
        public class PromoPeriodData
        {
            public PromoPeriod.Period CurrentPeriod;
            public DateTime CurrentPeriodStartDate;
            /// <summary>
            /// Starts at -1, below any zero-based index.
            /// </summary>
            public int MaxPopupIndexShown = -1;
        }

        [Serializable]
        public class GameModeSaveData
        {
            public Dictionary<string, GameModeContainer> Modes = new Dictionary<string, GameModeContainer>();
        }

        [Serializable]
        public class RockClimbaveData
        {
            public bool SkipTutorial = false;
        }
        
        [Serializable]
        public class SlalomSaveData
        {
            public List<int> UsedStartPaths = new List<int>();
            public List<string> AllUsedPaths = new List<string>();
            public DateTime PathExpiryDate = DateTime.MinValue;
        }

        [Serializable]
        public class UserAppStateData
        {
            public bool MaybeWroteReview = false;
            public bool CameraBasicsPending = false;
            public DateTime NextSpecialOfferPopupDate = DateTime.MinValue;
            public DateTime FirstLoginDate = DateTime.MinValue;
        }

        [Serializable]
        public class TempleSaveData
        {
            public bool ShouldClueInstructionsFreezeTime = true;
            public DateTime LastClueInstructionTimestamp = DateTime.MinValue;
            public DateTime LastPuzzleHowToSolveTimestamp = DateTime.MinValue;
        }

        [Serializable]
        public class AIAgentSaveData
        {
            /// <summary>
            /// Marked obsolete but still serialized, so values in existing saves still load.
            /// </summary>
            [Obsolete] [ES3Serializable] public bool HasSeenFirstGreeting = false;
            [Obsolete] [ES3Serializable] public bool HasSeenAIIntro = false;
            public bool HasSeenHomeScreenIntro = false;
            public bool HasSeenVoiceIntroPopup = false;
            public bool HasSeenPrivacyPopup = false;
            public bool ConversationLogConsent = false;
            [Obsolete] [ES3Serializable] public AIAgent.AIAgentModes Mode;
            public AIAgent.AIAgentVoices Voice;
        }

        [Serializable]
        public class RomSaveContainer
        {
            /// <summary>
            /// Each entry is built with its own range, so the Limited and Full entries start with
            /// different defaults.
            /// </summary>
            public RomSaveData LeftRomLimited = new RomSaveData(RangeOfMotion.Limited);
            public RomSaveData RightRomLimited = new RomSaveData(RangeOfMotion.Limited);
            public RomSaveData LeftRomFull = new RomSaveData(RangeOfMotion.Full);
            public RomSaveData RightRomFull = new RomSaveData(RangeOfMotion.Full);

            /// <summary>
            /// Any range other than Full returns the Limited entry. A side other than Left or Right
            /// throws.
            /// </summary>
            public RomSaveData GetRomData(Side side, RangeOfMotion rangeOfMotion)
            {
                switch (side)
                {
                    case Globals.Side.Left:
                        return rangeOfMotion == RangeOfMotion.Full ? LeftRomFull : LeftRomLimited;
                    case Globals.Side.Right:
                        return rangeOfMotion == RangeOfMotion.Full ? RightRomFull : RightRomLimited;
                    default:
                        throw new Exception("Need to specify a valid side to get Rom data");
                }
            }
        }

        [Serializable]
        public class RomSaveData
        {
            public const float DefaultFullRom = 0.6f;

            public RangeOfMotion RangeOfMotion;
            public float Arc;
            public float LowerValue;
            public float MiddleValue;
            public float UpperValue;
            public float CrossValue;

            /// <summary>
            /// Limited gets an arc of 0.33 with the four values left at 0. Every other type gets an
            /// arc of 1.25 and all four values at DefaultFullRom, 0.6.
            /// </summary>
            public RomSaveData(RangeOfMotion romType)
            {
                RangeOfMotion = romType;
                if (romType == RangeOfMotion.Limited)
                {
                    Arc = 0.33f;
                }
                else
                {
                    Arc = 1.25f;
                    LowerValue = DefaultFullRom;
                    MiddleValue = DefaultFullRom;
                    UpperValue = DefaultFullRom;
                    CrossValue = DefaultFullRom;
                }
            }
        }
    }
}
