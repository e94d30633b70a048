// Stands in for the NGUI kit: UICamera, which turns input into events on user interface objects.
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds the current touch, scheme, hovered and selected objects; Notify raises an event on an object.
/// No input device is read: the events fire when code raises them.
/// </summary>
public class UICamera : MonoBehaviour
{
    public enum ControlScheme
    {
        Mouse,
        Touch,
        Controller,
    }

    public enum ClickNotification
    {
        None,
        Always,
        BasedOnDelta,
    }

    /// <summary>One pointer: how far it moved and which objects it is over and pressing.</summary>
    public class MouseOrTouch
    {
        public Vector2 delta;
        public GameObject current;
        public GameObject pressed;
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    public static readonly BetterList<UICamera> list = new BetterList<UICamera>();
    public static ControlScheme currentScheme = ControlScheme.Touch;
    public static MouseOrTouch currentTouch;
    public static GameObject hoveredObject;
    public static GameObject selectedObject;

    /// <summary>Layers whose objects receive the events.</summary>
    public LayerMask eventReceiverMask = -1;

    public Camera cachedCamera
    {
        get { return GetComponent<Camera>(); }
    }

    /// <summary>
    /// Raises the event funcName (OnClick, OnPress, OnDrag, ...) on every component of go that has it,
    /// with obj as the argument when the handler takes one.
    /// </summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null) return;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (var component in go.GetComponents<MonoBehaviour>())
        {
            if (component == null || !component.enabled) continue;
            for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = null;
                foreach (var m in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == funcName && m.GetParameters().Length <= 1) method = m;
                }
                if (method == null) continue;
                method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { obj });
                break;
            }
        }
    }

    protected virtual void OnEnable()
    {
        list.Add(this);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }
}
