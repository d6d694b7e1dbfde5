// Stand-in for the Unity engine: the mouse that the start sets, and the pointer events that it sends.
namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new();

        public readonly Vector2Control position = new();
        public readonly ButtonControl leftButton = new();
    }

    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class ButtonControl
    {
        public bool isPressed;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
