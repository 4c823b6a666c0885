/*
 * Easy Save type that writes and reads BadgeInfoContainer. Both time spans are stored as float
 * seconds and the category as its enum; the badge type is stored as the container's stored rung.
 * Reading fills each known property in whatever order it arrives and skips unknown ones. Only
 * after that does it settle the badge type from the stored rung and the total time.
 */
using System;
using ES3Internal;
using ES3Types;
using Jaltador.Serializable;
using UnityEngine.Scripting;

namespace General.Badges
{
    /// <summary>
    /// Preserve keeps the type from being stripped, since it is only reached by reflection.
    /// </summary>
    [Preserve]
    [ES3PropertiesAttribute("_timeAccumulatedThisLevel", "_totalTime", "BadgeCategory", "BadgeType")]
    public class BadgeInfoContainerES3Type : ES3ObjectType
    {
        private const string TimeThisLevelKey = "_timeAccumulatedThisLevel";
        private const string TotalTimeKey = "_totalTime";
        private const string CategoryKey = "BadgeCategory";

        // Written as the stored rung - see BadgeInfoContainer.StoredBadgeType
        private const string BadgeTypeKey = "BadgeType";

        public BadgeInfoContainerES3Type() : base(typeof(BadgeInfoContainer)) { }

        protected override void WriteObject(object obj, ES3Writer writer)
        {
            var instance = (BadgeInfoContainer) obj;

            // Seconds as float: for example, 90 seconds is written as 90 and read back as one and
            // a half minutes.
            writer.WriteProperty<float>(TimeThisLevelKey, (float) instance.TimeAccumulatedThisLevel.TotalSeconds);
            writer.WriteProperty<float>(TotalTimeKey, (float) instance.TotalTime.TotalSeconds);
            writer.WriteProperty<BadgeCategory>(CategoryKey, instance.BadgeCategory);
            writer.WriteProperty<BadgeType>(BadgeTypeKey, instance.StoredBadgeType);
        }

        protected override void ReadObject<T>(ES3Reader reader, object obj)
        {
            var instance = (BadgeInfoContainer) obj;

            // If the badge type property is absent, the rung is settled from New.
            BadgeType storedRung = BadgeType.New;

            foreach (string propertyName in reader.Properties)
            {
                switch (propertyName)
                {
                    case TimeThisLevelKey:
                        instance.TimeAccumulatedThisLevel = TimeSpan.FromSeconds(reader.Read<float>());
                        break;

                    case TotalTimeKey:
                        instance.TotalTime = TimeSpan.FromSeconds(reader.Read<float>());
                        break;

                    case CategoryKey:
                        instance.BadgeCategory = reader.Read<BadgeCategory>();
                        break;

                    case BadgeTypeKey:
                        storedRung = reader.Read<BadgeType>();
                        break;

                    default:
                        // Unknown keys are skipped so that their values are consumed and do not
                        // break reading the properties after them.
                        reader.Skip();
                        break;
                }
            }

            // Resolved here, after every property has been read, because the total time is
            // what settles a stored rung - it has to be read first, but the properties make
            // no promise about the order they arrive in
            instance.BadgeType = BadgeInfoContainer.RungFromStored(storedRung, instance.TotalTime);
        }

        protected override object ReadObject<T>(ES3Reader reader)
        {
            // Builds an empty container and fills it through the overload above, so both read
            // paths share one rule set.
            var instance = new BadgeInfoContainer();
            ReadObject<T>(reader, instance);
            return instance;
        }
    }
}
