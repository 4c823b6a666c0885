/*
 * Gives AppSettings an ApplicationSettingsBase holding the settings it reads, backed by a provider
 * that stores nothing on disk. GetPropertyValues hands back a fresh value for each requested
 * property, so reads start from defaults, and SetPropertyValues discards what Save passes. Values
 * set in a test therefore live only in that TestSettings instance.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Launcher.Tests
{
    // The launcher's settings as AppSettings reads them, kept in memory: Save() writes no file.
    [SettingsProvider(typeof(InMemorySettingsProvider))]
    public sealed class TestSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        public string Application
        {
            get => (string)this["Application"];
            set => this["Application"] = value;
        }

        [UserScopedSetting]
        public string PortalUrl
        {
            get => (string)this["PortalUrl"];
            set => this["PortalUrl"] = value;
        }

        /// <summary>
        /// A fresh SettingsPropertyValue turns the string "False" into the value read before
        /// anything is set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool disableQuit
        {
            get => (bool)this["disableQuit"];
            set => this["disableQuit"] = value;
        }
    }

    public sealed class InMemorySettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; } = "Launcher.Tests";

        /// <summary>
        /// A null name falls back to the provider's type name, because the base Initialize rejects
        /// a null name.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config) =>
            base.Initialize(name ?? nameof(InMemorySettingsProvider), config);

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context,
                                                                          SettingsPropertyCollection collection)
        {
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                // Each value starts from the property's default and is tied to no stored value.
                values.Add(new SettingsPropertyValue(property));
            }

            return values;
        }

        /// <summary>
        /// Saving does nothing, so nothing set in one test outlives its settings object.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
        }
    }
}
