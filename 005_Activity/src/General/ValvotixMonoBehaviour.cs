/*
 * A base MonoBehaviour that fills reference-type fields marked with FindInSceneAttribute or
 * GetComponentAttribute by reflection. Awake runs the Awake step of FindInScene and GetComponent.
 * Start runs the Start step of FindInScene and then sets IsMonoBehaviourInitialized. Subclasses
 * that override Awake or Start must call the base method, or their fields are not filled and the
 * flag stays false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using General.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace General
{
    [UsedImplicitly]
    public class ValvotixMonoBehaviour : MonoBehaviour
    {
        public bool IsMonoBehaviourInitialized { get; private set; }

        protected virtual void Awake()
        {
            CheckAttributes_Awake();
        }

        [UsedImplicitly]
        protected virtual void Start()
        {
            CheckAttributes_Start();

            // Set only after the Start pass, so a true value means both attribute passes have run
            // for this object.
            IsMonoBehaviourInitialized = true;
        }

        private void CheckAttributes_Awake()
        {
            // Each type in the chain is scanned because GetFields on a derived type does not
            // return private fields declared in its bases.
            foreach (var currentType in GetTypeIncludingBaseTypes(GetType()))
            {
                foreach (var field in currentType.GetFields(BindingFlags.Instance |
                                                            BindingFlags.NonPublic |
                                                            BindingFlags.Public))
                {
                    // Value-type fields are skipped, so these attributes have no effect on structs
                    // or primitives.
                    if (field.FieldType.IsValueType == false)
                    {
                        foreach (FindInSceneAttribute findInSceneAttribute in
                                 field
                                    .GetCustomAttributes(true)
                                    .OfType<FindInSceneAttribute>())
                        {
                            findInSceneAttribute.SetValue_Awake(field, this);
                        }

                        foreach (GetComponentAttribute getComponentAttribute in
                                 field
                                    .GetCustomAttributes(true)
                                    .OfType<GetComponentAttribute>())
                        {
                            getComponentAttribute.SetValue(field, this);
                        }
                    }
                }
            }
        }

        private void CheckAttributes_Start()
        {
            foreach (var currentType in GetTypeIncludingBaseTypes(GetType()))
            {
                foreach (var field in currentType.GetFields(BindingFlags.Instance |
                                                            BindingFlags.NonPublic |
                                                            BindingFlags.Public))
                {
                    // The Start pass has no GetComponent step; those fields were set once in
                    // Awake.
                    if (field.FieldType.IsValueType == false)
                    {
                        foreach (FindInSceneAttribute findInSceneAttribute in
                                 field
                                    .GetCustomAttributes(true)
                                    .OfType<FindInSceneAttribute>())
                        {
                            findInSceneAttribute.SetValue_Start(field, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: for C deriving from B deriving from ValvotixMonoBehaviour, this yields C then
        /// B, so fields declared on ValvotixMonoBehaviour itself are not scanned.
        /// </summary>
        private static IEnumerable<System.Type> GetTypeIncludingBaseTypes(System.Type target)
        {
            do
            {
                // The null checks cover a walk that passes the stop type or starts outside this
                // hierarchy; such a walk ends once the base chain runs out.
                if (target != null)
                {
                    yield return target;
                    target = target.BaseType;
                }
            } while (target != null && target != typeof(ValvotixMonoBehaviour));
        }
    }
}
