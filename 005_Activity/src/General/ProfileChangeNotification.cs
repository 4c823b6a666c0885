/*
 * Bundles a localization key with a minimum display time, which defaults to 0.5 when not given.
 */
namespace General
{
    public class ProfileChangeNotification
    {
        public string LocalizationKey;
        public float MinDisplayTime;

        public ProfileChangeNotification(string localizationKey, float minDisplayTime = 0.5f)
        {
            LocalizationKey = localizationKey;
            MinDisplayTime = minDisplayTime;
        }
    }
}
