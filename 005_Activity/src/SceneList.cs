/// <summary>
/// Scene name constants for referring to scenes by name without literal strings, each value equal
/// to its field name. The list mixes activity scenes, login and startup scenes, prototypes,
/// benchmarks and test scenes. Two entries are build-settings reminders whose names ask that test
/// scenes stay at the bottom and that scene order be kept with empty scenes. Field names keep each
/// scene's own spelling, including the lowercase rock_climb pair. Each value is const and fixed at
/// build time, so when a scene is renamed, its string here must be changed to match.
/// </summary>
public static class SceneList {
   public const string ActivitySelect = "ActivitySelect";
   public const string AdminScene = "AdminScene";
   public const string ArtBenchmarkScene = "ArtBenchmarkScene";
   public const string ArtBenchmarkScene_02 = "ArtBenchmarkScene_02";
   public const string AvatarPreview = "AvatarPreview";
   public const string BallMazeArtProps = "BallMazeArtProps";
   public const string BallMazeInputPrototype = "BallMazeInputPrototype";
   public const string BallMazeObstaclePrototypes = "BallMazeObstaclePrototypes";
   public const string BallMazeScene = "BallMazeScene";
   public const string BallMazeTerrainTiles = "BallMazeTerrainTiles";
   public const string BuildSettingsReminder_KeepTestScenesAtBottomOfSceneList_AsTheyAreSmallAndLikelyToChange = "BuildSettingsReminder_KeepTestScenesAtBottomOfSceneList_AsTheyAreSmallAndLikelyToChange";
   public const string BuildSettingsReminder_MaintainSceneOrderWithEmptyScenesInBuild_IfNeededForUpdateSize = "BuildSettingsReminder_MaintainSceneOrderWithEmptyScenesInBuild_IfNeededForUpdateSize";
   public const string CanvasEnvironment = "CanvasEnvironment";
   public const string ContinueGestureTest = "ContinueGestureTest";
   public const string CustomizeConfigUITest = "CustomizeConfigUITest";
   public const string CyclingScene = "CyclingScene";
   public const string DebugSelect = "DebugSelect";
   public const string EntryPoint = "EntryPoint";
   public const string FilteringTest = "FilteringTest";
   public const string FirstTimeAssessment = "FirstTimeAssessment";
   public const string GardenIdle_Scene = "GardenIdle_Scene";
   public const string GardenScene = "GardenScene";
   public const string HandMouseScene = "HandMouseScene";
   public const string HeadTest = "HeadTest";
   public const string InAppPurchaseTest = "InAppPurchaseTest";
   public const string LEtracking = "LEtracking";
   public const string LoginScene = "LoginScene";
   /// <summary>
   /// Only scene name here carrying a suffix that matches the TelmeVia_SYRIVIO application entry.
   /// </summary>
   public const string LoginScene_SYRIVIO = "LoginScene_SYRIVIO";
   public const string MoveNetPerformanceDebug = "MoveNetPerformanceDebug";
   public const string ParticlesTest = "ParticlesTest";
   public const string PickleballScene = "PickleballScene";
   public const string PositionHelperTest = "PositionHelperTest";
   public const string RaftingScene = "RaftingScene";
   public const string rock_climb = "rock_climb";
   public const string rock_climb_benchmark = "rock_climb_benchmark";
   public const string RockClimbingScene = "RockClimbingScene";
   public const string RowTracking = "RowTracking";
   public const string SaveDataTest = "SaveDataTest";
   public const string SkeletonDisplayTest = "SkeletonDisplayTest";
   public const string SlalomEasyScene = "SlalomEasyScene";
   public const string StandUpTracking = "StandUpTracking";
   public const string StartupScene = "StartupScene";
   public const string TempleScene = "TempleScene";
   public const string WalkInputTestScene = "WalkInputTestScene";
}
