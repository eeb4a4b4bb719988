// Stand-in for the Unity engine and its UI, input and TextMeshPro packages.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 up => new(0, 1, 0);
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Color(float r, float g, float b)
    {
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGB({0:F2}, {1:F2}, {2:F2})", r, g, b);
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)Math.PI / 180;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    }

    public static class Time { public static float deltaTime { get; internal set; } }

    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application { public static void Quit() => Environment.Exit(0); }

    public class Camera : Behaviour;

    public class Light : Behaviour;

    public class CharacterController : Component
    {
        /// <summary>
        /// Adds speed × deltaTime to the position with no gravity or collisions. Unity's SimpleMove
        /// ignores the y speed, applies gravity and collides.
        /// </summary>
        public void SimpleMove(Vector3 speed) => transform.position += speed * Time.deltaTime;
    }

    public class HeaderAttribute(string header) : Attribute;

    public class SpaceAttribute : Attribute;

    public class SerializeField : Attribute;
}

namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour { public string text = ""; }

    public class Button : MonoBehaviour { public bool interactable = true; }

    public class Image : MonoBehaviour { public Color color = new(1, 1, 1); }

    public class Slider : MonoBehaviour
    {
        float v;
        /// <summary>
        /// Always clamps to 0..1, while Unity's Slider clamps to its own minValue and maxValue.
        /// </summary>
        public float value { get => v; set => v = Mathf.Clamp(value, 0, 1); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData;

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }

    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.InputSystem
{
    public class InputValue(object value)
    {
        public T Get<T>() => (T)value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour { public string text = ""; }
}
