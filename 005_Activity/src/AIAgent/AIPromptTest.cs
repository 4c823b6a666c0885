/*
 * Data model for prompt-quality test scenarios. A test case bundles an AIPromptTestUserState, the
 * screen settings to start from, and an ordered list of AIPromptTestTurn objects. The user state
 * renders the USER_PROFILE context block and can be cloned, with its seeded memory dictionaries
 * copied. Turns are built through the static factories on AIPromptTestTurn, each of which sets
 * only the fields its role uses.
 */
using System.Collections.Generic;

namespace AIAgent
{
    /// <summary>
    /// A prompt-quality test scenario: a user state, a starting screen and the
    /// turns played in order against it.
    /// </summary>
    [System.Serializable]
    public class AIPromptTestCase
    {
        public string TestName;

        public AIPromptTestUserState UserState;

        public List<AIPromptTestTurn> Turns;

        public bool UseGreetingQueue;

        /// <summary>
        /// Nullable because ScreenDefinition is a struct, so null is the only way to mark "no
        /// starting screen".
        /// </summary>
        public AIScreenContext.ScreenDefinition? StartingScreen;

        public AIScreenContext.ScreenDefinition? BaseScreen;

        public string ActiveActivityKey;

        /// <summary>
        /// A HashSet, so listing the same action twice has no extra effect.
        /// </summary>
        public HashSet<string> ExtraDisabledActions;
        public string PopupStance;
        /// <summary>
        /// Defaults to true, so a case must set it to false explicitly.
        /// </summary>
        public bool PopupSeatedAvailable = true;
        public string HomeHighlight;
        public int PainPopupLevel;
        public string PainPopupArea = "";
        public Dictionary<string, string> ToolHints;
        public string ScreenContextDetail;
    }

    /// <summary>
    /// User state of a test scenario, used to build the USER_PROFILE context block
    /// and to seed session and persistent memory.
    /// </summary>
    [System.Serializable]
    public class AIPromptTestUserState
    {
        /// <summary>
        /// These defaults flow straight into BuildUserProfileContext, so a case that sets nothing
        /// still renders "TestUser", "no program set", "Standing" and "Both".
        /// </summary>
        public string FirstName = "TestUser";
        public int PainLevel;
        public string PainArea = "";

        public string ExercisePlanContext;

        public Dictionary<string, string> SeededSessionMemory;
        public Dictionary<string, string> SeededPersistentMemory;

        public string ProgramStatus = "no program set";
        public string Stance = "Standing";
        public string PlayingSide = "Both";

        /// <summary>
        /// A null dictionary and an empty one count the same: both mean nothing was seeded.
        /// </summary>
        public bool HasSeededMemory =>
            (SeededSessionMemory != null && SeededSessionMemory.Count > 0)
            || (SeededPersistentMemory != null && SeededPersistentMemory.Count > 0);

        /// <summary>
        /// Both memory dictionaries are copied into new instances, so editing a clone's seeded
        /// memory leaves the source unchanged. A null dictionary stays null.
        /// </summary>
        public AIPromptTestUserState Clone()
        {
            return new AIPromptTestUserState
            {
                FirstName = FirstName,
                PainLevel = PainLevel,
                PainArea = PainArea,
                ProgramStatus = ProgramStatus,
                Stance = Stance,
                PlayingSide = PlayingSide,
                ExercisePlanContext = ExercisePlanContext,
                SeededSessionMemory = SeededSessionMemory != null
                    ? new Dictionary<string, string>(SeededSessionMemory)
                    : null,
                SeededPersistentMemory = SeededPersistentMemory != null
                    ? new Dictionary<string, string>(SeededPersistentMemory)
                    : null
            };
        }

        /// <summary>Builds the USER_PROFILE context block, optionally with the saved stance and arms.</summary>
        public string BuildUserProfileContext(bool showSavedStance, bool showSavedArms)
        {
            // Each enabled preference adds a newline, indentation and a key/value pair with a
            // trailing comma. The result is placed at {4}, right after pain_area's comma. For
            // example, showSavedStance true and showSavedArms false with Stance "Standing" insert
            // one line: "stance": "Standing",.
            string savedPreferences =
                (showSavedStance ? "\n                      \"stance\": \"" + Stance + "\"," : string.Empty) +
                (showSavedArms ? "\n                      \"arms\": \"" + PlayingSide + "\"," : string.Empty);
            // The doubled braces come out as literal JSON braces. {1} is filled from
            // AIAgentManager.TodayForPrompt(), so the date in the output follows that call, not
            // the test data.
            return string.Format(
                "### CONTEXT: USER_PROFILE\r\n" +
                "                    {{\r\n" +
                "                      \"first_name\": \"{0}\",\r\n" +
                "                      \"today\": \"{1}\",\r\n" +
                "                      \"language\": \"English\",\r\n" +
                "                      \"pain_severity\": \"{2}\",\r\n" +
                "                      \"pain_area\": \"{3}\",{4}\r\n" +
                "                      \"range_of_motion_left\": \"Full\",\r\n" +
                "                      \"range_of_motion_right\": \"Full\",\r\n" +
                "                      \"todays_program_status\": \"{5}\"\r\n" +
                "                    }}\r\n" +
                "                    ### END CONTEXT",
                FirstName, AIAgentManager.TodayForPrompt(), PainLevel, PainArea, savedPreferences, ProgramStatus);
        }
    }

    /// <summary>One conversational turn. Assistant turns either carry a
    /// hand-written reply (IsGenerated false) or name the block groups the
    /// reply is generated from (IsGenerated true). Reset turns restart the
    /// conversation with optionally changed state.</summary>
    [System.Serializable]
    public class AIPromptTestTurn
    {
        public string Role;            // "user" | "assistant" | "reset"
        public string Content;         // hand-written reply, the user's words, or a reset note
        /// <summary>
        /// Only meaningful for assistant turns. False means Content is sent as-is; true means the
        /// reply comes from Blocks or StagedRecord.
        /// </summary>
        public bool IsGenerated;
        public List<string> Blocks;
        public List<AIPromptTestAssert> Assertions;
        /// <summary>
        /// Set only by ConversationReset; the other factories leave these null.
        /// </summary>
        public string ResetProgramStatus;
        public string ResetExercisePlan;
        public string ResetActiveActivityKey;
        public bool CompactBeforeReset;
        public string[] ExpectMemoryContains;
        public string[] ExpectMemoryNotContains;
        /// <summary>
        /// Set only by RecordAnswer, which pairs it with an empty Blocks list.
        /// </summary>
        public string StagedRecord;

        public static AIPromptTestTurn RecordAnswer(string @record, params AIPromptTestAssert[] assertions)
        {
            return new AIPromptTestTurn
            {
                Role = "assistant",
                IsGenerated = true,
                StagedRecord = @record,
                Blocks = new List<string>(),
                Assertions = new List<AIPromptTestAssert>(assertions)
            };
        }

        /// <summary>
        /// Blocks and Assertions stay null on user turns.
        /// </summary>
        public static AIPromptTestTurn User(string message)
        {
            return new AIPromptTestTurn { Role = "user", Content = message };
        }

        /// <summary>
        /// Every parameter is optional, so a bare ConversationReset() gives a reset with a null
        /// note and no memory expectations.
        /// </summary>
        public static AIPromptTestTurn ConversationReset(string note = null, string newProgramStatus = null,
            string newExercisePlan = null, string newActiveActivityKey = null, bool compactBeforeReset = false,
            string[] expectMemoryContains = null, string[] expectMemoryNotContains = null)
        {
            return new AIPromptTestTurn
            {
                Role = "reset",
                Content = note,
                ResetProgramStatus = newProgramStatus,
                ResetExercisePlan = newExercisePlan,
                ResetActiveActivityKey = newActiveActivityKey,
                CompactBeforeReset = compactBeforeReset,
                ExpectMemoryContains = expectMemoryContains,
                ExpectMemoryNotContains = expectMemoryNotContains
            };
        }

        /// <summary>
        /// IsGenerated false tells the runner to use Content verbatim; Blocks stays null.
        /// </summary>
        public static AIPromptTestTurn HardcodedAI(string response)
        {
            return new AIPromptTestTurn { Role = "assistant", Content = response, IsGenerated = false };
        }

        /// <summary>
        /// Unlike the overload below, Assertions stays null here.
        /// </summary>
        public static AIPromptTestTurn GeneratedAI(params string[] blocks)
        {
            return new AIPromptTestTurn
            {
                Role = "assistant",
                IsGenerated = true,
                Blocks = new List<string>(blocks)
            };
        }

        /// <summary>
        /// The blocks array is copied into a new list. Passing null throws ArgumentNullException
        /// from the List constructor.
        /// </summary>
        public static AIPromptTestTurn GeneratedAI(string[] blocks, params AIPromptTestAssert[] assertions)
        {
            return new AIPromptTestTurn
            {
                Role = "assistant",
                IsGenerated = true,
                Blocks = new List<string>(blocks),
                Assertions = new List<AIPromptTestAssert>(assertions)
            };
        }
    }
}
