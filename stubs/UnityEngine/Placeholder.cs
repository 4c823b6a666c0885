// Stand-in for engine content that is not in this repository (prefabs and scenes): a blank placeholder, as missing art
// is. A placeholder is an object with its component, and for each reference that the component serializes (public or
// [SerializeField]; a component, GameObject or Transform) a blank child object of that type, filled the same way a few
// levels deep (a reference to a script that the object sits under is that script); a list of the engine's own parts
// holds one; a component the script fetches for itself ([GetComponent]) is on its object, or on a child where it
// looks in its children. Resources gives a prefab that has no file as such a placeholder; a host builds a scene's
// objects with Fill. Nothing is drawn; assets and values keep what the class gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Placeholder
    {
        private const int Depth = 8;

        // A reference of an abstract or general type gets the plain kind that a prefab would hold there.
        private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
        {
            { typeof(TMP_Text), typeof(TextMeshProUGUI) },
            { typeof(Graphic), typeof(Image) },
            { typeof(MaskableGraphic), typeof(Image) },
            { typeof(Selectable), typeof(Button) },
        };

        /// <summary>Gives each serialized reference of the component that is not set a blank object of its type, a
        /// few levels deep, as the prefab or scene that holds the component would have it.</summary>
        /// <param name="leaveOut">Fields left as they are.</param>
        public static void Fill(Component owner, params string[] leaveOut) => Fill(owner, Depth, leaveOut);

        private static void Fill(Component owner, int depth, string[] leaveOut = null)
        {
            if (depth <= 0) return;
            for (var type = owner.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (leaveOut != null && leaveOut.Contains(field.Name)) continue;
                    if (field.GetValue(owner) is Object set && set) continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        // A component that the script fetches for itself ([GetComponent]) is on its own object, or on a
                        // blank child where the script looks in its children.
                        var fetch = field.GetCustomAttributes().FirstOrDefault(a => a.GetType().Name == "GetComponentAttribute");
                        var inChildren = fetch?.GetType().GetProperty("Mode")?.GetValue(fetch)?.ToString() == "IncludeChildren";
                        if (fetch != null && typeof(Component).IsAssignableFrom(field.FieldType)
                            && (inChildren ? owner.GetComponentInChildren(field.FieldType, true) : owner.GetComponent(field.FieldType)) == null
                            && !(Concrete.TryGetValue(field.FieldType, out var kind) ? kind : field.FieldType).IsAbstract)
                        {
                            var holder = owner.gameObject;
                            if (inChildren) (holder = new GameObject(field.Name, typeof(RectTransform))).transform.SetParent(owner.transform);
                            holder.AddComponent(Concrete.TryGetValue(field.FieldType, out kind) ? kind : field.FieldType);
                        }
                        continue;
                    }
                    if (field.FieldType.IsArray || field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // A list of the engine's own parts (images, objects …) holds one blank object; one of scripts is empty.
                        var itemType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                        if (itemType.Assembly != typeof(Object).Assembly || field.GetValue(owner) is System.Collections.IList { Count: > 0 }) continue;
                        var item = Make(itemType, field.Name, owner.transform, depth);
                        if (item == null) continue;
                        var list = field.FieldType.IsArray ? Array.CreateInstance(itemType, 1) : (System.Collections.IList)Activator.CreateInstance(field.FieldType);
                        if (list is Array array) array.SetValue(item, 0);
                        else list.Add(item);
                        field.SetValue(owner, list);
                        continue;
                    }
                    var made = Make(field.FieldType, field.Name, owner.transform, depth);
                    if (made != null) field.SetValue(owner, made);
                }
            }
        }

        private static object Make(Type type, string name, Transform parent, int depth)
        {
            if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
            {
                var plain = new GameObject(name, typeof(RectTransform));
                plain.transform.SetParent(parent);
                return type == typeof(GameObject) ? plain : plain.transform;
            }

            if (!typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type)) return null;
            // A script that the object sits under is the one it refers to (a panel's owner), not a new blank.
            var above = type.Assembly == typeof(Component).Assembly ? null : parent.gameObject.GetComponentInParent(type, true);
            if (above != null) return above;
            var make = Concrete.TryGetValue(type, out var concrete) ? concrete : type;
            if (make.IsAbstract) return null;
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            var component = go.AddComponent(make);
            if (component is TMP_InputField input)
            {
                input.targetGraphic = go.AddComponent<Image>();
                input.textComponent = go.AddComponent<TextMeshProUGUI>();
            }
            else if (component is ScrollRect scroll)
            {
                scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
                scroll.content.SetParent(go.transform);
            }
            else if (component is Button || component is Toggle)
            {
                // As the engine's menu makes them: an image, and a text label on a child.
                ((Selectable)component).targetGraphic = go.GetComponent<Graphic>() ?? go.AddComponent<Image>();
                new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(go.transform);
            }

            Fill(component, depth - 1);
            return component;
        }

        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        // The prefab at a Resources path, outside any scene: its object carries the component asked for, or, loaded as
        // an object, the component named as the prefab (where the game has one class of that name).
        internal static Object Prefab(string path, Type type)
        {
            if (type.IsAbstract) return null;
            GameObject.MakingAsset = true;
            try
            {
                if (!Prefabs.TryGetValue(path, out var go) || !go)
                {
                    var name = System.IO.Path.GetFileName(path);
                    Prefabs[path] = go = new GameObject(name, typeof(RectTransform));
                    var named = typeof(Component).IsAssignableFrom(type) ? null : Named(name);
                    if (named != null) Fill(go.AddComponent(named));
                }
                if (!typeof(Component).IsAssignableFrom(type)) return go;
                var component = go.GetComponent(type);
                if (component == null) Fill(component = go.AddComponent(type));
                return component;
            }
            finally { GameObject.MakingAsset = false; }
        }

        private static Type Named(string name)
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters).Take(2).ToArray();
            return found.Length == 1 ? found[0] : null;
        }
    }
}
