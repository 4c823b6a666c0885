/*
 * On start, sets a fixed user name, creates a slalom level, takes that level's provider, and hands
 * both to a config button found in the scene.
 */
using General;
using General.Attributes;
using General.Globals;
using UI.CustomizeConfig;

namespace Activity.Configs
{
    public class ExampleConfigButtonUseScript : ValvotixMonoBehaviour
    {
        [FindInScene]
        CustomizeConfigButton _configButton;

        protected override void Start()
        {
            base.Start();
            //Pretend we logged in as this user for the magic to work:
            Singleton<AppSettings>.Instance.CurrentUsername = "EditorTest";
            
            // A new level object is created here rather than taken from the shared registry.
            SlalomActivityLevel level = new SlalomActivityLevel();
            SlalomConfigProvider configProvider = level.Configs;
            
            _configButton.SetConfigProvider(activityLevel: level, configProvider: configProvider);
        }
    }
}
