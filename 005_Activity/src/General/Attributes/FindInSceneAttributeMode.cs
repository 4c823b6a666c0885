/*
 * Modes for finding a scene object: required, optional, plus two deprecated nested-prefab
 * variants.
 */
namespace General.Attributes
{
    public enum FindInSceneAttributeMode
    {
        Required,
        Optional,
        NestedPrefabDelayed_Deprecated,
        NestedPrefabDelayed_And_Optional_Deprecated
    }
}
