/*
 * Fills a field on a ValvotixMonoBehaviour with Unity objects of that field's type found in the
 * loaded scene. SetValue_Awake and SetValue_Start split the work by Mode: the two nested-prefab
 * delayed modes are filled at Start, the others at Awake, so a caller that runs both on a tagged
 * field fills it once. Scalar fields receive the first match and array fields receive every match.
 * A missing match logs an error unless the mode is optional.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace General.Attributes
{
	/// <summary>
	/// Use this to guarantee that a field will be filled with a Unity object from the scene.
	/// If we need this trick on many fields, then <see href="https://www.reddit.com/r/Unity3D/comments/cbnz83/reccomendations_on_easy_dependency_injection_or/et37803/"> Dependency Injection </see>
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	[MeansImplicitUse]
	public class FindInSceneAttribute : Attribute
	{
		public FindInSceneAttribute()
		{
			// Required is the default, so a field with no scene match logs an error unless Mode is
			// set otherwise.
			Mode = FindInSceneAttributeMode.Required;
		}

		public FindInSceneAttributeMode Mode { get; set; }

		public void SetValue_Awake(FieldInfo taggedFieldInfo, ValvotixMonoBehaviour targetBehaviour)
		{
			if (this.IsNestedPrefabDelayedMode(Mode))
			{
				return;
			}
			this.SetValue(taggedFieldInfo, targetBehaviour);
		}

		public void SetValue_Start(FieldInfo taggedFieldInfo, ValvotixMonoBehaviour targetBehaviour)
		{
			if (!this.IsNestedPrefabDelayedMode(Mode))
			{
				return;
			}
			this.SetValue(taggedFieldInfo, targetBehaviour);
		}

		/// <summary>
		/// Whether the value is assigned in Start rather than in Awake, for the nested prefab modes.
		/// </summary>
		/// <param name="mode"></param>
		private bool IsNestedPrefabDelayedMode(FindInSceneAttributeMode mode) => Mode == FindInSceneAttributeMode.NestedPrefabDelayed_Deprecated ||
		                                                                        Mode == FindInSceneAttributeMode.NestedPrefabDelayed_And_Optional_Deprecated;

		private void SetValue(FieldInfo taggedFieldInfo, ValvotixMonoBehaviour targetBehaviour)
		{
			var type = taggedFieldInfo.FieldType;
			// Array fields are searched by element type. With FindObjectsSortMode.None the result
			// order is not guaranteed, so which object counts as first is not fixed.
			var sceneObjects = type.IsArray ? GameObject.FindObjectsByType(type.GetElementType(), FindObjectsSortMode.None) : GameObject.FindObjectsByType(type, FindObjectsSortMode.None);

			UnityEngine.Object firstSceneObject = null;
			if (sceneObjects != null)
			{
				firstSceneObject = sceneObjects.FirstOrDefault();
				// A scalar field with several matches logs an error but is still assigned the
				// first one.
				if (sceneObjects.Length > 1 && !type.IsArray)
				{
					Debug.LogErrorFormat("Multiple objects for [FindInScene]: {0} (type {1}) for component {2} on {3}",
						taggedFieldInfo.Name, type.Name, targetBehaviour.GetType().Name, targetBehaviour.name
					);
				}
			}

			if (firstSceneObject == null)
			{
				switch (Mode)
				{
					case FindInSceneAttributeMode.Optional:
					case FindInSceneAttributeMode.NestedPrefabDelayed_And_Optional_Deprecated:
						break;
					case FindInSceneAttributeMode.Required:
					case FindInSceneAttributeMode.NestedPrefabDelayed_Deprecated:
						Debug.LogErrorFormat("Couldn't [FindInScene] {0} (type {1}) for component {2} on {3}",
							taggedFieldInfo.Name, type.Name, targetBehaviour.GetType().Name, targetBehaviour.name
						);
						break;
					default:
						// Mode values other than the four listed throw.
						throw new ArgumentOutOfRangeException();
				}
			}

			// A scalar field is assigned even when nothing was found, which writes null.
			if (type.IsArray == false)
			{
				taggedFieldInfo.SetValue(targetBehaviour, firstSceneObject);
				return;
			}

			// FindObjectsByType returns an Object[], which cannot be assigned to a typed array
			// field, so the matches are copied into an array of the element type. For example,
			// three scene cameras become a Camera[3].
			var container = Array.CreateInstance(type.GetElementType(), sceneObjects.Length);
			Array.Copy(sceneObjects, container, sceneObjects.Length);
			taggedFieldInfo.SetValue(targetBehaviour, container);
		}
	}
}
