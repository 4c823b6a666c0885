// Stand-in for the Unity engine's object model (UnityEngine.Object, Component, MonoBehaviour, Transform):
// written from the callers in this repository, not the engine itself.
namespace UnityEngine
{
    public class Object
    {
    }

    public class Component : Object
    {
        private Transform _transform;
        public Transform transform => _transform ??= new Transform();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class AddComponentMenu : System.Attribute
    {
        public AddComponentMenu(string menuName) { componentMenu = menuName; }
        public string componentMenu { get; }
    }
}
