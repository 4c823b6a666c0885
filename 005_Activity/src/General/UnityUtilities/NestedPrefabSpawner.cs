/*
 * In Awake, instantiates a prefab under a serialized parent. It skips this only when the prefab
 * carries an ActivityUIComponent that ComponentListHelper reports as not required for the current
 * module type, which is read from the ProgramManager singleton.
 */
using Activity;
using General.Configuration;
using General.Debugging;
using General.Globals;
using General.ProgramLoader;
using UnityEngine;

namespace General.UnityUtilities
{
    public class NestedPrefabSpawner : ValvotixMonoBehaviour
    {
        [SerializeField]
        private GameObject _parent;
        [SerializeField]
        private GameObject _prefab;
        /// <summary>
        /// This stays null when the prefab was judged not required.
        /// </summary>
        public GameObject SpawnedObject { get; private set; }

        private ModuleType CurrentModuleType => Singleton<ProgramManager>.Instance.CurrentModule.Type;

        protected override void Awake()
        {
            base.Awake();

            if (!IsObjectRequired())
            {
                return;
            }

            // An empty parent is expected. A parent that already has children is logged as an
            // error, but the prefab is still spawned.
            DebugUtils.LogErrorIfFail(_parent.transform.childCount == 0, "Nested prefab target transform already has children. Incorrect setup?");

            SpawnedObject = Instantiate(_prefab, _parent.transform);
        }

        private bool IsObjectRequired()
        {
            DebugUtils.LogErrorIfFail(_prefab, "Prefab to spawn is null!");

            //determine whether the object is required by the scene
            ActivityUIComponent activityUIComponent = _prefab.GetComponent<ActivityUIComponent>();
            if (activityUIComponent == null) //if there isn't one attached, it is required, by default
            {
                return true;
            }

            return ComponentListHelper.IsUIComponentRequired(activityUIComponent, CurrentModuleType);
        }
    }
}
