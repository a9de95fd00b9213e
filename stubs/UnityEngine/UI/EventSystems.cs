// Stand-in for UnityEngine.EventSystems (Unity can't be had here): UIBehaviour, the EventSystem with
// current, its input module and IsPointerOverGameObject, which tests the pointer (a touch or the mouse)
// against the screen rects of the active raycast-target graphics under active canvases.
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
