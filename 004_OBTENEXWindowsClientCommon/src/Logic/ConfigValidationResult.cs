namespace OBTENEX.Windows.ClientCommon.Logic
{
    /// <summary>
    /// What ConfigFileValidator.Validate found: both config files load, exe.config is missing or
    /// corrupt (restored from its backup where one exists, never deleted), or user.config was
    /// corrupt and has been deleted so that the settings start again from their defaults.
    /// </summary>
    public enum ConfigValidationResult
    {
        Valid,
        ExeConfigCorrupt,
        UserConfigCorrupt_Deleted
    }
}
