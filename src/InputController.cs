/*
 * Reads input each frame and forwards it to the ControlInterface on the same object. It uses
 * touches when any exist, otherwise the left mouse button as touch id 0. Each touch start and each
 * held frame becomes a down call, with only the start marked new; an end or cancel becomes an up
 * call. Every call first raises anyInputEvent.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Turns touches (or the mouse) into the scene's ControlInterface calls, and reports any input, which
/// keeps the idle timer from running out.
/// </summary>
public class InputController : MonoBehaviour
{
    public UnityEvent anyInputEvent;

    private ControlInterface control;

    void Start()
    {
        control = GetComponent<ControlInterface>();
    }

    void Update()
    {
        // Touches win: the mouse is read only in frames with no touch.
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        Down(touch.position, true, touch.fingerId);
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        Up(touch.position, touch.fingerId);
                        break;
                    // Moved and Stationary phases land here, so a held finger reports down every
                    // frame.
                    default:
                        Down(touch.position, false, touch.fingerId);
                        break;
                }
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            Down(Input.mousePosition, true, 0);
        }
        else if (Input.GetMouseButton(0))
        {
            Down(Input.mousePosition, false, 0);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Up(Input.mousePosition, 0);
        }
    }

    void Down(Vector3 position, bool isNewInteraction, int touchId)
    {
        anyInputEvent.Invoke();
        // With no ControlInterface component, input still raises anyInputEvent.
        if (control != null)
        {
            control.OnMouseDownEvent(position, isNewInteraction, touchId);
        }
    }

    void Up(Vector3 position, int touchId)
    {
        anyInputEvent.Invoke();
        if (control != null)
        {
            control.OnMouseUpEvent(position, false, touchId);
        }
    }
}
