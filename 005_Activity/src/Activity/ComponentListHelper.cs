/*
 * Decides which optional activity UI parts apply to a module as a set of boolean flags. The
 * default enables every flag except the difficulty selector, which is on only for clinician users.
 * SitToStand and Pickleball_Leaderboard turn some flags off. IsUIComponentRequired matches a
 * component's exact runtime type to one flag and treats any other type as required.
 */
using Activity.General;
using General;
using General.Configuration;
using GlobalBehaviours;
using UI.SkeletonDisplay;
using UnityEngine;

namespace Activity
{
    /// <summary>
    /// Convenient function library for getting UI components from the activity type
    /// </summary>
    public static class ComponentListHelper
    {
        /// <summary>
        /// Each call builds new lists and reads the logged-in user, so results follow the current
        /// user type; modules not listed get an unmodified default list.
        /// </summary>
        public static UIComponentList GetComponentListForActivityType(ModuleType type)
        {
            var list = ActivityUIComponents();

            switch (type)
            {
                // SitToStand keeps the restart message, timer and MoveNet UI but drops config,
                // score screen, RPE quiz, in-game UI and difficulty selector.
                case ModuleType.SitToStand:
                    list.UseCustomizeConfig = false;
                    list.UseScoreBreakScreen = false;
                    list.UseRPEQuiz = false;
                    list.UseInGameUI = false;
                    list.UseDifficultySelector = false;
                    return list;

                case ModuleType.Pickleball_Leaderboard:
                    list.UseRPEQuiz = false;
                    list.UseDifficultySelector = false;
                    return list;
            }
            return ActivityUIComponents();
        }

        /// <summary>
        /// Builds a list with every flag false.
        /// </summary>
        private static UIComponentList NoAdditionalUIComponents()
        {
            UIComponentList list = new UIComponentList
            {
                ShowRestartMessage = false, 
                UseCustomizeConfig = false,
                UseActivityTimer = false,
                UseInGameUI = false,
                UseMoveNetUI = false,
                UseScoreBreakScreen = false,
                UseRPEQuiz = false,
                UseDifficultySelector = false
            };
            return list;
        }

        /// <summary>
        /// The difficulty selector flag needs a logged-in user and is true only for clinicians.
        /// </summary>
        private static UIComponentList ActivityUIComponents()
        {
            UIComponentList list = new UIComponentList()
            {
                ShowRestartMessage = true,
                UseCustomizeConfig = true,
                UseActivityTimer = true,
                UseInGameUI = true,
                UseMoveNetUI = true,
                UseScoreBreakScreen = true,
                UseRPEQuiz = true,
                UseDifficultySelector = Global.UserSettings.LoggedInUser.Type ==  UserType.Clinician
            };
            return list;
        }


        /// <summary>
        /// Plain mutable flags; every call returns a new instance, so callers can change it without
        /// affecting others.
        /// </summary>
        public class UIComponentList
        {
            public bool ShowRestartMessage { get; set; }
            public bool UseCustomizeConfig { get; set; }
            
            public bool UseActivityTimer { get; set; }
            
            public bool UseInGameUI { get; set; }
            public bool UseMoveNetUI { get; set; }
            public bool UseScoreBreakScreen { get; set; }
            public bool UseRPEQuiz { get; set; }
            public bool UseDifficultySelector { get; set; }
        }

        /// <summary>
        /// Example: an RPEQuiz in a SitToStand scene gives false. Subclasses of the listed types
        /// don't match and so count as required.
        /// </summary>
        public static bool IsUIComponentRequired(ActivityUIComponent component, ModuleType type)
        {
            var list = GetComponentListForActivityType(type);

            if (component.GetType() == typeof(UI.CustomizeConfig.CustomizeConfigButton))
            {
                return list.UseCustomizeConfig;
            }
            
            if (component.GetType() == typeof(ActivityTimer))
            {
                return list.UseActivityTimer;
            }

            if (component.GetType() == typeof(global::General.Activity.OptionsMenuUI))
            {
                return list.UseInGameUI;
            }
            
            if (component.GetType() == typeof(MoveNetUI))
            {
                return list.UseMoveNetUI;
            }
            
            if (component.GetType() == typeof(General.EndOfGameUI.EndOfGameUI))
            {
                return list.UseScoreBreakScreen;
            }

            if (component.GetType() == typeof(RPEQuiz))
            {
                return list.UseRPEQuiz;
            }

            if (component.GetType() == typeof(UI.InGameUI.InGameDifficultySelector))
            {
                return list.UseDifficultySelector;
            }

            return true;
        }
    }
}
