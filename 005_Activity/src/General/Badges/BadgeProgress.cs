/*
 * Records when a badge category was earned and moves that record between the local save format and
 * the WCF contract. The TimeSpan is kept out of the save and stored through a private
 * whole-seconds property instead. The WCF conversions use the same property, so every path carries
 * whole seconds. The helper extensions map the two category enums case by case and throw on any
 * value they do not list.
 */
using System;

namespace General.Badges
{
    [Serializable]
    public class BadgeProgress
    {
        #region Fields

        public BadgeCategory Category;

        [ES3NonSerializable]
        public TimeSpan TimeEarned;

        #endregion
        
        #region Properties

        [ES3Serializable]
        private int TimeEarnedSeconds
        {
            // The cast truncates toward zero, so 90.7 seconds is saved as 90 and reloads as
            // exactly 90 seconds.
            get => (int)TimeEarned.TotalSeconds;
            set => TimeEarned = TimeSpan.FromSeconds(value);
        }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Declaring the WCF constructor removes the implicit parameterless one, so it is restated
        /// for code that builds an empty instance.
        /// </summary>
        public BadgeProgress() { }

        public BadgeProgress(OBTENEX.Portal.Contract.WCFModels.WCFBadgeProgress progress)
        {
            Category = progress.Category.FromWcf();
            // Goes through the property setter, so TimeEarned is rebuilt from the seconds.
            TimeEarnedSeconds = progress.TimeEarnedSeconds;
        }
        
        #endregion
        
        #region Public Methods

        public OBTENEX.Portal.Contract.WCFModels.WCFBadgeProgress ToWcf()
        {
            return new OBTENEX.Portal.Contract.WCFModels.WCFBadgeProgress
            {
                Category = Category.ToWcf(),
                TimeEarnedSeconds = TimeEarnedSeconds
            };
        }

        #endregion
    }
    
    public static class BadgeCategoryHelper
    {
        #region Public Methods

        public static OBTENEX.Portal.Lib.BadgeCategory ToWcf(this BadgeCategory category)
        {
            return category switch
            {
                BadgeCategory.None => OBTENEX.Portal.Lib.BadgeCategory.None,
                BadgeCategory.Legs => OBTENEX.Portal.Lib.BadgeCategory.Legs,
                BadgeCategory.Arms => OBTENEX.Portal.Lib.BadgeCategory.Arms,
                BadgeCategory.Core => OBTENEX.Portal.Lib.BadgeCategory.Core,
                BadgeCategory.Cognitive => OBTENEX.Portal.Lib.BadgeCategory.Cognitive,
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
            };
        }

        public static BadgeCategory FromWcf(this OBTENEX.Portal.Lib.BadgeCategory category)
        {
            return category switch
            {
                OBTENEX.Portal.Lib.BadgeCategory.None => BadgeCategory.None,
                OBTENEX.Portal.Lib.BadgeCategory.Legs => BadgeCategory.Legs,
                OBTENEX.Portal.Lib.BadgeCategory.Arms => BadgeCategory.Arms,
                OBTENEX.Portal.Lib.BadgeCategory.Core => BadgeCategory.Core,
                OBTENEX.Portal.Lib.BadgeCategory.Cognitive => BadgeCategory.Cognitive,
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
            };
        }

        #endregion
    }
}
