public static partial class ResourceList
{
    /// <summary>
    /// Each dictionary maps an enum member to a path under a Resources folder, with no file
    /// extension, which is the form UnityEngine.Resources.Load expects.
    /// </summary>
    private static System.Collections.Generic.Dictionary<ResourceList.Image, string> Images;
    private static System.Collections.Generic.Dictionary<ResourceList.Animation, string> Animations;
    private static System.Collections.Generic.Dictionary<ResourceList.Font, string> Fonts;
    private static System.Collections.Generic.Dictionary<ResourceList.Material, string> Materials;
    private static System.Collections.Generic.Dictionary<ResourceList.Prefab, string> Prefabs;
    private static System.Collections.Generic.Dictionary<ResourceList.Video, string> Videos;
    /// <summary>
    /// All seven maps are filled once by the static constructor and only read afterwards.
    /// </summary>
    private static System.Collections.Generic.Dictionary<ResourceList.Asset, string> Assets;
    
    /// <summary>
    /// The overload is chosen by the enum type of the argument, which decides which dictionary is
    /// searched. A value with no entry throws KeyNotFoundException from the indexer. A path with no
    /// asset of type T makes Resources.Load return null.
    /// </summary>
    public static T Load<T>(ResourceList.Image img) where T : UnityEngine.Object
    {
        return UnityEngine.Resources.Load<T>(Images[img]);
    }
    
    /// <summary>
    /// Animation has no members and Animations is empty, so any value passed here, such as
    /// (ResourceList.Animation)0, throws KeyNotFoundException.
    /// </summary>
    public static T Load<T>(ResourceList.Animation img) where T : UnityEngine.Object
    {
        return UnityEngine.Resources.Load<T>(Animations[img]);
    }
    
    /// <summary>
    /// Fonts is empty, so every call to this overload throws KeyNotFoundException before
    /// Resources.Load is reached.
    /// </summary>
    public static T Load<T>(ResourceList.Font img) where T : UnityEngine.Object
    {
        return UnityEngine.Resources.Load<T>(Fonts[img]);
    }
    
    /// <summary>
    /// Materials is empty, so every call to this overload throws KeyNotFoundException.
    /// </summary>
    public static T Load<T>(ResourceList.Material img) where T : UnityEngine.Object
    {
        return UnityEngine.Resources.Load<T>(Materials[img]);
    }
    
    /// <summary>
    /// For example, Load&lt;GameObject&gt;(Prefab.Prefabs_UI_LoadingController) looks up
    /// "Prefabs/UI/LoadingController" and passes it to Resources.Load&lt;GameObject&gt;. Loading a
    /// prefab this way returns the asset itself, not a scene instance.
    /// </summary>
    public static T Load<T>(ResourceList.Prefab img) where T : UnityEngine.Object
    {
        return UnityEngine.Resources.Load<T>(Prefabs[img]);
    }
    
    public static T Load<T>(ResourceList.Video img) where T : UnityEngine.Object
    {
        // Videos is empty, so every call to this overload throws KeyNotFoundException.
        return UnityEngine.Resources.Load<T>(Videos[img]);
    }
    
    /// <summary>
    /// Asset paths are mostly bare names at the root of a Resources folder, with the BadgeData and
    /// MetricData entries one folder down.
    /// </summary>
    public static T Load<T>(ResourceList.Asset img) where T : UnityEngine.Object
    {
        return UnityEngine.Resources.Load<T>(Assets[img]);
    }
    
    /// <summary>
    /// Runs once, before the first access to any member of ResourceList, so every Load call sees
    /// fully built dictionaries.
    /// </summary>
    static ResourceList()
    {
        // Each table is filled in a local and only then assigned to its field, so each field is
        // assigned once, already holding its entries.
        System.Collections.Generic.Dictionary<ResourceList.Image, string> f_group_0 = new System.Collections.Generic.Dictionary<ResourceList.Image, string>();
        // Enum names are the path with each slash turned into an underscore;
        // Textures/GUI/cursorPointer becomes Textures_GUI_cursorPointer.
        f_group_0.Add(ResourceList.Image.Textures_GUI_cursorPointer, "Textures/GUI/cursorPointer");
        f_group_0.Add(ResourceList.Image.Textures_GUI_mouse_cursor, "Textures/GUI/mouse_cursor");
        Images = f_group_0;
        // The categories with no members still get empty dictionaries rather than null, so their
        // Load overloads fail with a missing key, not a null reference.
        Animations = new System.Collections.Generic.Dictionary<ResourceList.Animation, string>();
        Fonts = new System.Collections.Generic.Dictionary<ResourceList.Font, string>();
        Materials = new System.Collections.Generic.Dictionary<ResourceList.Material, string>();
        System.Collections.Generic.Dictionary<ResourceList.Prefab, string> f_group_1 = new System.Collections.Generic.Dictionary<ResourceList.Prefab, string>();
        f_group_1.Add(ResourceList.Prefab.Prefabs_Globals_DebugErrorAlerter, "Prefabs/Globals/DebugErrorAlerter");
        f_group_1.Add(ResourceList.Prefab.Prefabs_Globals_ExceptionManager, "Prefabs/Globals/ExceptionManager");
        f_group_1.Add(ResourceList.Prefab.Prefabs_Globals_GlobalDebugDisplay, "Prefabs/Globals/GlobalDebugDisplay");
        f_group_1.Add(ResourceList.Prefab.Prefabs_Globals_GlobalDebugUI, "Prefabs/Globals/GlobalDebugUI");
        // A space in a path also becomes an underscore in the enum name: "Shutdown Warning" maps
        // to Prefabs_Globals_Shutdown_Warning.
        f_group_1.Add(ResourceList.Prefab.Prefabs_Globals_Shutdown_Warning, "Prefabs/Globals/Shutdown Warning");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_AIAgent_AIAgentWidget, "Prefabs/UI/AIAgent/AIAgentWidget");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_BrowserSensor_BrowserSensorManager, "Prefabs/UI/BrowserSensor/BrowserSensorManager");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_BrowserSensor_SensorBrowserPanel, "Prefabs/UI/BrowserSensor/SensorBrowserPanel");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_Configuration_RestartedOverlay, "Prefabs/UI/Configuration/RestartedOverlay");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_GlobalButtons_GlobalButtonSet, "Prefabs/UI/GlobalButtons/GlobalButtonSet");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_GlobalButtons_SettingsModal, "Prefabs/UI/GlobalButtons/SettingsModal");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_InAppPurchase_BrowserUI, "Prefabs/UI/InAppPurchase/BrowserUI");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_LoadingController, "Prefabs/UI/LoadingController");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_MoveNetSensor_CameraPermissionPrompt, "Prefabs/UI/MoveNetSensor/CameraPermissionPrompt");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_MoveNetSensor_MoveNetErrorPanel, "Prefabs/UI/MoveNetSensor/MoveNetErrorPanel");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_PortalServiceIndicator, "Prefabs/UI/PortalServiceIndicator");
        f_group_1.Add(ResourceList.Prefab.Prefabs_UI_WebcamErrorPanel, "Prefabs/UI/WebcamErrorPanel");
        // All seventeen Prefab members have an entry, so every named prefab value resolves to a
        // path.
        Prefabs = f_group_1;
        Videos = new System.Collections.Generic.Dictionary<ResourceList.Video, string>();
        System.Collections.Generic.Dictionary<ResourceList.Asset, string> f_group_2 = new System.Collections.Generic.Dictionary<ResourceList.Asset, string>();
        // Dictionary.Add throws ArgumentException on a duplicate key, so each enum member may be
        // listed only once here.
        f_group_2.Add(ResourceList.Asset.ActivityKnowledgeLibrary, "ActivityKnowledgeLibrary");
        f_group_2.Add(ResourceList.Asset.AIAgentPromptConfiguration, "AIAgentPromptConfiguration");
        f_group_2.Add(ResourceList.Asset.BadgeData_ArmsCategoryData, "BadgeData/ArmsCategoryData");
        f_group_2.Add(ResourceList.Asset.BadgeData_BadgeDataList, "BadgeData/BadgeDataList");
        f_group_2.Add(ResourceList.Asset.BadgeData_BronzeBadge, "BadgeData/BronzeBadge");
        f_group_2.Add(ResourceList.Asset.BadgeData_CognitiveCategoryData, "BadgeData/CognitiveCategoryData");
        f_group_2.Add(ResourceList.Asset.BadgeData_CoreCategoryData, "BadgeData/CoreCategoryData");
        f_group_2.Add(ResourceList.Asset.BadgeData_DiamondBadge, "BadgeData/DiamondBadge");
        f_group_2.Add(ResourceList.Asset.BadgeData_GoldBadge, "BadgeData/GoldBadge");
        f_group_2.Add(ResourceList.Asset.BadgeData_LegsCategoryData, "BadgeData/LegsCategoryData");
        f_group_2.Add(ResourceList.Asset.BadgeData_NoBadge, "BadgeData/NoBadge");
        f_group_2.Add(ResourceList.Asset.BadgeData_PlatinumBadge, "BadgeData/PlatinumBadge");
        f_group_2.Add(ResourceList.Asset.BadgeData_SilverBadge, "BadgeData/SilverBadge");
        f_group_2.Add(ResourceList.Asset.DOTweenSettings, "DOTweenSettings");
        f_group_2.Add(ResourceList.Asset.GoogleAuthSettings, "GoogleAuthSettings");
        f_group_2.Add(ResourceList.Asset.I2Languages, "I2Languages");
        f_group_2.Add(ResourceList.Asset.MetricData_DistSideStepped, "MetricData/DistSideStepped");
        f_group_2.Add(ResourceList.Asset.MetricData_NumArmRaises, "MetricData/NumArmRaises");
        f_group_2.Add(ResourceList.Asset.MetricData_NumKneeRaises, "MetricData/NumKneeRaises");
        f_group_2.Add(ResourceList.Asset.MetricData_NumLateralArmExtensions, "MetricData/NumLateralArmExtensions");
        f_group_2.Add(ResourceList.Asset.MetricData_NumPuzzlesSolved, "MetricData/NumPuzzlesSolved");
        f_group_2.Add(ResourceList.Asset.MetricData_NumShots, "MetricData/NumShots");
        f_group_2.Add(ResourceList.Asset.MetricData_NumSquatData, "MetricData/NumSquatData");
        f_group_2.Add(ResourceList.Asset.MetricData_NumTrunkFlexions, "MetricData/NumTrunkFlexions");
        f_group_2.Add(ResourceList.Asset.MetricData_NumWeightShifts, "MetricData/NumWeightShifts");
        // The path keeps its spaces, "Performance Metric Data List", while the enum name replaces
        // them with underscores.
        f_group_2.Add(ResourceList.Asset.MetricData_Performance_Metric_Data_List, "MetricData/Performance Metric Data List");
        f_group_2.Add(ResourceList.Asset.MetricData_TimePlayed, "MetricData/TimePlayed");
        f_group_2.Add(ResourceList.Asset.MicrosoftAuthSettings, "MicrosoftAuthSettings");
        f_group_2.Add(ResourceList.Asset.NarratorAudioLibrary, "NarratorAudioLibrary");
        // All twenty-nine Asset members, 0 through 28, have an entry.
        Assets = f_group_2;
    }
    
    /// <summary>
    /// Members run in alphabetical order of their paths with explicit values from 0 upward. A new
    /// asset needs both a member here and a matching Add in the static constructor, or loading it
    /// throws.
    /// </summary>
    public enum Asset
    {
        
        ActivityKnowledgeLibrary = 0,
        
        AIAgentPromptConfiguration = 1,
        
        BadgeData_ArmsCategoryData = 2,
        
        BadgeData_BadgeDataList = 3,
        
        BadgeData_BronzeBadge = 4,
        
        BadgeData_CognitiveCategoryData = 5,
        
        BadgeData_CoreCategoryData = 6,
        
        BadgeData_DiamondBadge = 7,
        
        BadgeData_GoldBadge = 8,
        
        BadgeData_LegsCategoryData = 9,
        
        BadgeData_NoBadge = 10,
        
        BadgeData_PlatinumBadge = 11,
        
        BadgeData_SilverBadge = 12,
        
        DOTweenSettings = 13,
        
        GoogleAuthSettings = 14,
        
        I2Languages = 15,
        
        MetricData_DistSideStepped = 16,
        
        MetricData_NumArmRaises = 17,
        
        MetricData_NumKneeRaises = 18,
        
        MetricData_NumLateralArmExtensions = 19,
        
        MetricData_NumPuzzlesSolved = 20,
        
        MetricData_NumShots = 21,
        
        MetricData_NumSquatData = 22,
        
        MetricData_NumTrunkFlexions = 23,
        
        MetricData_NumWeightShifts = 24,
        
        MetricData_Performance_Metric_Data_List = 25,
        
        MetricData_TimePlayed = 26,
        
        MicrosoftAuthSettings = 27,
        
        NarratorAudioLibrary = 28,
    }
    
    /// <summary>
    /// Both Image members have paths under Textures/GUI.
    /// </summary>
    public enum Image
    {
        
        Textures_GUI_cursorPointer = 0,
        
        Textures_GUI_mouse_cursor = 1,
    }
    
    /// <summary>
    /// Values 0 to 16 follow the alphabetical order of the prefab paths, each matched by one entry
    /// in the static constructor.
    /// </summary>
    public enum Prefab
    {
        
        Prefabs_Globals_DebugErrorAlerter = 0,
        
        Prefabs_Globals_ExceptionManager = 1,
        
        Prefabs_Globals_GlobalDebugDisplay = 2,
        
        Prefabs_Globals_GlobalDebugUI = 3,
        
        Prefabs_Globals_Shutdown_Warning = 4,
        
        Prefabs_UI_AIAgent_AIAgentWidget = 5,
        
        Prefabs_UI_BrowserSensor_BrowserSensorManager = 6,
        
        Prefabs_UI_BrowserSensor_SensorBrowserPanel = 7,
        
        Prefabs_UI_Configuration_RestartedOverlay = 8,
        
        Prefabs_UI_GlobalButtons_GlobalButtonSet = 9,
        
        Prefabs_UI_GlobalButtons_SettingsModal = 10,
        
        Prefabs_UI_InAppPurchase_BrowserUI = 11,
        
        Prefabs_UI_LoadingController = 12,
        
        Prefabs_UI_MoveNetSensor_CameraPermissionPrompt = 13,
        
        Prefabs_UI_MoveNetSensor_MoveNetErrorPanel = 14,
        
        Prefabs_UI_PortalServiceIndicator = 15,
        
        Prefabs_UI_WebcamErrorPanel = 16,
    }
    
    /// <summary>
    /// No members, so Load with an Animation argument can never find a key.
    /// </summary>
    public enum Animation
    {
    }
    
    /// <summary>
    /// No members; the Font overload of Load exists but has nothing to resolve.
    /// </summary>
    public enum Font
    {
    }
    
    /// <summary>
    /// No members, matching the empty Materials dictionary.
    /// </summary>
    public enum Material
    {
    }
    
    /// <summary>
    /// No members, matching the empty Videos dictionary.
    /// </summary>
    public enum Video
    {
    }
}
