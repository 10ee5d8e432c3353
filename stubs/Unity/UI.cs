// Engine stand-in (not Unity): the UI components the game's menus use. Nothing is drawn; texts,
// images and states are kept for the game and the tests to read.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;

        /// <summary>Setting it reports the change, as a tap on the toggle would.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ScrollRect : Behaviour { }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public class GridLayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
    }
}
