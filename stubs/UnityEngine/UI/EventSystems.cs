// Stand-in for UnityEngine.EventSystems (Unity can't be had here): UIBehaviour, the EventSystem with
// current, its input module and IsPointerOverGameObject, which tests the pointer (a touch or the mouse)
// against the screen rects of the active raycast-target graphics under active canvases. As Unity's input
// module does each frame, a touch that begins and ends on the same button (above the topmost graphic
// that the raycast hits) presses it.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The last enabled EventSystem.</summary>
        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(s => !IsAlive(s));
                return enabledSystems.Count == 0 ? null : enabledSystems[enabledSystems.Count - 1];
            }
        }

        /// <summary>The first active, enabled input module on the EventSystem's object.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                    if (module.isActiveAndEnabled) return module;
                return null;
            }
        }

        void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        Button pressed;

        /// <summary>The input module's pass over the first touch: the button under it when it begins is pressed
        /// when it ends on that button.</summary>
        void Update()
        {
            Touch[] touches = Input.touches;
            if (current != this || currentInputModule == null || touches.Length == 0) return;
            if (touches[0].phase == TouchPhase.Began) pressed = UIInput.ButtonAt(touches[0].position);
            if (touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled) return;
            if (touches[0].phase == TouchPhase.Ended && pressed != null && UIInput.ButtonAt(touches[0].position) == pressed) UIInput.Press(pressed);
            pressed = null;
        }

        /// <summary>Whether the default pointer (the first touch, else the mouse) is over UI.</summary>
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>Whether the pointer is over UI: a touch by its finger id, or for a negative id the
        /// first touch, else the mouse.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 point;
            if (!PointerPosition(pointerId, out point)) return false;
            return IsScreenPointOverUI(point);
        }

        static bool PointerPosition(int pointerId, out Vector2 point)
        {
            point = Vector2.zero;
            Touch[] touches = Input.touches;
            if (pointerId >= 0)
            {
                foreach (Touch touch in touches)
                {
                    if (touch.fingerId == pointerId)
                    {
                        point = touch.position;
                        return true;
                    }
                }
                return false;
            }
            point = touches.Length > 0 ? touches[0].position : (Vector2)Input.mousePosition;
            return true;
        }

        /// <summary>Whether a screen point lies over an active, enabled raycast-target graphic under an
        /// active canvas, with no CanvasGroup above it blocking raycasts.</summary>
        internal static bool IsScreenPointOverUI(Vector2 point)
        {
            Canvas.UpdateAll();
            foreach (Graphic graphic in Object.FindObjectsOfType<Graphic>())
                if (graphic.RaycastHit(point)) return true;
            return false;
        }

        /// <summary>The graphic that a raycast from a screen point on the screen hits first, as Unity's GraphicRaycaster
        /// orders them: under the root canvas of the highest sortingOrder, the one drawn last (later in the hierarchy).</summary>
        internal static Graphic RaycastTop(Vector2 point)
        {
            if (point.x < 0f || point.y < 0f || point.x > Screen.width || point.y > Screen.height) return null;
            Canvas.UpdateAll();
            Graphic top = null;
            foreach (Graphic graphic in Object.FindObjectsOfType<Graphic>())
                if (graphic.RaycastHit(point) && (top == null || DrawnAbove(graphic, top))) top = graphic;
            return top;
        }

        static bool DrawnAbove(Graphic a, Graphic b)
        {
            int orderA = a.GetComponentInParent<Canvas>().RootCanvas().sortingOrder, orderB = b.GetComponentInParent<Canvas>().RootCanvas().sortingOrder;
            if (orderA != orderB) return orderA > orderB;
            List<int> pathA = DrawPath(a.transform), pathB = DrawPath(b.transform);
            for (int i = 0; i < pathA.Count && i < pathB.Count; i++)
                if (pathA[i] != pathB[i]) return pathA[i] > pathB[i];
            return pathA.Count > pathB.Count;
        }

        /// <summary>The sibling indices from the root down to a transform.</summary>
        static List<int> DrawPath(Transform t)
        {
            List<int> path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }

    public class TouchInputModule : PointerInputModule
    {
    }
}
