/*
 * Defines three attributes. The first fills a tagged field by searching the behaviour's own
 * object, its children or its parents for a component of the field's type. The second attaches a
 * prefab choice to a class. The third is an empty marker. MeansImplicitUse tells JetBrains code
 * analysis not to report tagged members as unused.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace General.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    [MeansImplicitUse]
    public class GetComponentAttribute : Attribute
    {
        public GetComponentAttribute()
        {
            Mode = GetComponentMode.Default;
        }

        public GetComponentMode Mode { get; set; }

        /// <summary>
        /// Searches by the field's declared type according to Mode. It logs an error when nothing
        /// is found and a warning when more than one is found, then assigns the first result. The
        /// child and parent searches pass true, so inactive objects are included, and Unity
        /// includes the object itself in both searches.
        /// </summary>
        public void SetValue(System.Reflection.FieldInfo taggedFieldInfo, ValvotixMonoBehaviour targetBehaviour)
        {
            var type = taggedFieldInfo.FieldType;
            Component[] components;
            switch (Mode)
            {
                case GetComponentMode.Default:
                {
                    components = targetBehaviour.GetComponents(type);
                    break;
                }
                case GetComponentMode.IncludeChildren:
                {
                    components = targetBehaviour.GetComponentsInChildren(type, true);
                    break;
                }
                case GetComponentMode.IncludeParents:
                {
                    components = targetBehaviour.GetComponentsInParent(type, true);
                    break;
                }
                // Reached only for Mode values outside the three defined cases.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (components.Length == 0)
            {
                Debug.LogErrorFormat(
                    "Couldn't [GetComponent] {0} (type {1}) for component {2} on {3}",
                    taggedFieldInfo.Name,
                    type.Name,
                    targetBehaviour.GetType().Name,
                    targetBehaviour.name);
            }
            else if (components.Length > 1)
            {
                Debug.LogWarningFormat(
                    "Multiple components for [GetComponent] {0} (type {1}) for component {2} on {3}",
                    taggedFieldInfo.Name,
                    type.Name,
                    targetBehaviour.GetType().Name,
                    targetBehaviour.name);
            }

            // With zero results FirstOrDefault gives null, so after the error the field is still
            // written, with null.
            Component component = components.FirstOrDefault();
            taggedFieldInfo.SetValue(targetBehaviour, component);
        }
    }

    [AttributeUsage(AttributeTargets.Class,
        AllowMultiple = false,
        Inherited = true)]
    [MeansImplicitUse]
    public class ResourceDetails : Attribute
    {
        /// <summary>
        /// Single use per class and inherited by subclasses, as declared by the AttributeUsage
        /// above.
        /// </summary>
        public ResourceList.Prefab PrefabToInstantiate { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class UsedInTestAttribute : Attribute
    {
    }
}
