// Stand-in for UnityEngine.UI's Selectable and Button (Unity can't be had here): interactable (with the
// CanvasGroups above it), colour block and sprite state kept as set, and Button.onClick; UIInput is the
// host's and the tests' way to click a named active button as a player's tap on it would, and finds the
// button that a tap at a screen point presses.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color disabledColor { get; set; }

        internal static ColorBlock defaultColorBlock
        {
            get { return new ColorBlock { disabledColor = new Color(0.78431f, 0.78431f, 0.78431f, 0.50196f) }; }
        }
    }

    public struct SpriteState
    {
        public Sprite disabledSprite { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        SpriteState m_SpriteState;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }

        /// <summary>Interactable, and no enabled CanvasGroup above it says otherwise (as Unity's
        /// Selectable.IsInteractable).</summary>
        internal bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowInteraction(transform);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        /// <summary>What a completed tap on the button does (Button.Press): onClick, when the button is
        /// active and interactable.</summary>
        internal bool Press()
        {
            if (!IsActive() || !IsInteractable()) return false;
            m_OnClick.Invoke();
            return true;
        }
    }

    /// <summary>UI clicks for the host and the tests.</summary>
    public static class UIInput
    {
        /// <summary>
        /// Clicks the button of this GameObject name (or a name path ending in it, "ScreenMenu/ButtonPlay"; see Named)
        /// as a tap at its centre would. False when no tap there reaches it.
        /// </summary>
        public static bool Click(string buttonName)
        {
            return Click(Named(buttonName));
        }

        /// <summary>Clicks the given button as a tap at its centre would: only when that tap reaches it.</summary>
        public static bool Click(Button button)
        {
            return Reaches(button) && Press(button);
        }

        /// <summary>The button that a tap last pressed (a caller may clear it to see whether the next one does).</summary>
        public static Button LastPressed { get; set; }

        /// <summary>What a completed tap on a button does: its onClick runs (an exception in it is logged, as Unity's
        /// event system does) when it is active and interactable.</summary>
        internal static bool Press(Button button)
        {
            bool pressed = true;
            try
            {
                pressed = button.Press();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (pressed) LastPressed = button;
            return pressed;
        }

        /// <summary>The names of the buttons that a tap at their centre reaches now, in scene order.</summary>
        public static string[] ClickableButtonNames()
        {
            List<string> names = new List<string>();
            foreach (Button button in ClickableButtons())
                if (Reaches(button)) names.Add(Holder(button).name);
            return names.ToArray();
        }

        /// <summary>
        /// The active button of this name (or a name path ending in it; a button in a layout cell goes by the cell's
        /// name) that a tap at its centre reaches, else the first one of the name; failing a button of that name, the
        /// same of the buttons holding a part of that name (their picture). Null when there is none.
        /// </summary>
        public static Button Named(string buttonName)
        {
            foreach (bool part in new[] { false, true })
            {
                Button found = null;
                foreach (Button button in Object.FindObjectsOfType<Button>())
                {
                    if (!NameMatches(Holder(button), buttonName) && (!part || !Array.Exists(button.GetComponentsInChildren<Transform>(), t => NameMatches(t, buttonName)))) continue;
                    if (Reaches(button)) return button;
                    if (found == null) found = button;
                }
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Whether a tap at the button's centre presses it: it is clickable and the topmost there.</summary>
        public static bool Reaches(Button button)
        {
            return IsClickable(button) && ButtonAt(Centre(button)) == button;
        }

        /// <summary>A button's centre in screen pixels, where the UI raycast places its rect.</summary>
        public static Vector2 Centre(Button button)
        {
            RectTransform rect = (RectTransform)button.transform;
            Vector3 world = rect.TransformPoint(rect.rect.center);
            Canvas canvas = button.GetComponentInParent<Canvas>();
            Camera cam = canvas == null ? null : canvas.EventCamera;
            return cam == null ? (Vector2)world : (Vector2)cam.WorldToScreenPoint(world);
        }

        /// <summary>What a tap at a screen point lands on: the topmost raycast-target graphic's object, or null.</summary>
        public static GameObject TopAt(Vector2 screenPoint)
        {
            Graphic top = EventSystem.RaycastTop(screenPoint);
            return top == null ? null : top.gameObject;
        }

        /// <summary>The button that a tap at a screen point presses: the nearest active one holding what it lands on.</summary>
        public static Button ButtonAt(Vector2 screenPoint)
        {
            GameObject top = TopAt(screenPoint);
            for (Transform t = top == null ? null : top.transform; t != null; t = t.parent)
            {
                Button button = t.GetComponent<Button>();
                if (button != null && button.isActiveAndEnabled) return button;
            }
            return null;
        }

        static IEnumerable<Button> ClickableButtons()
        {
            foreach (Button button in Object.FindObjectsOfType<Button>())
                if (IsClickable(button)) yield return button;
        }

        /// <summary>The object a button goes by: the cell a layout group places it in (a level button), else its own.</summary>
        static Transform Holder(Button button)
        {
            Transform cell = button.transform.parent;
            return cell != null && cell.parent != null && cell.parent.GetComponent<LayoutGroup>() != null ? cell : button.transform;
        }

        static bool IsClickable(Button button)
        {
            if (button == null || !button.isActiveAndEnabled || !button.IsInteractable()) return false;
            Canvas canvas = button.GetComponentInParent<Canvas>();
            if (canvas != null && !canvas.isActiveAndEnabled) return false;
            return CanvasGroup.AllowRaycasts(button.transform);
        }

        static bool NameMatches(Transform t, string path)
        {
            string[] parts = path.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i]) return false;
                t = t.parent;
            }
            return true;
        }
    }
}
