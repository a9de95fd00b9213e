// Stand-in for UnityEngine.Input, Touch and TouchPhase (Unity can't be had here): the device is a touch
// screen that the host feeds (SetTouches); it has no axes. As Unity does on phones, the first touch also
// drives the mouse: button 0 is down while it lasts, GetMouseButtonDown in the frame it began,
// GetMouseButtonUp in the frame it ended, and mousePosition follows it (kept after it ends).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
        }

        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] given = new Touch[0];
        static int givenFrame;
        static Vector3 lastMousePosition;
        /// <summary>
        /// Puts the fingers on the screen; call it between frames (before Engine.Frame()). The phases given
        /// are what the next frame sees; after that frame the stand-in moves them on by itself: a Began or
        /// Moved touch stays as Stationary and an Ended or Canceled one is lifted. So a tap is
        /// SetTouches(Began at p), a frame, SetTouches(Ended at p), a frame; a drag puts frames with
        /// SetTouches(Moved at q) in between. SetTouches() with none lifts every finger without an Ended.
        /// </summary>
        public static void SetTouches(params Touch[] touches)
        {
            given = touches == null ? new Touch[0] : (Touch[])touches.Clone();
            givenFrame = Time.frameCount;
            if (given.Length > 0) lastMousePosition = given[0].position;
        }

        /// <summary>Lifts every finger (for a fresh scene).</summary>
        internal static void Reset()
        {
            given = new Touch[0];
            givenFrame = 0;
            lastMousePosition = Vector3.zero;
        }

        // The touches of this frame, moving the phases on once the frame that showed them has passed.
        static Touch[] Current()
        {
            int frame = Time.frameCount;
            if (frame < givenFrame) givenFrame = frame;
            if (frame <= givenFrame + 1) return given;
            List<Touch> held = new List<Touch>();
            foreach (Touch t in given)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                held.Add(new Touch(t.fingerId, t.position, TouchPhase.Stationary));
            }
            given = held.ToArray();
            givenFrame = frame;
            return given;
        }

        public static Touch[] touches { get { return (Touch[])Current().Clone(); } }
        public static int touchCount { get { return Current().Length; } }

        public static Vector3 mousePosition { get { return lastMousePosition; } }

        public static bool GetMouseButton(int button)
        {
            Touch[] now = Current();
            return button == 0 && now.Length > 0 && now[0].phase != TouchPhase.Ended && now[0].phase != TouchPhase.Canceled;
        }

        public static bool GetMouseButtonDown(int button)
        {
            Touch[] now = Current();
            return button == 0 && now.Length > 0 && now[0].phase == TouchPhase.Began;
        }

        public static bool GetMouseButtonUp(int button)
        {
            Touch[] now = Current();
            return button == 0 && now.Length > 0 && (now[0].phase == TouchPhase.Ended || now[0].phase == TouchPhase.Canceled);
        }

        /// <summary>True while a finger is on the screen.</summary>
        public static bool anyKey { get { return GetMouseButton(0); } }
        /// <summary>True in the frame a finger touches down.</summary>
        public static bool anyKeyDown { get { return GetMouseButtonDown(0); } }

        /// <summary>A touch screen has no axes: every axis (the mouse wheel too) reads 0.</summary>
        public static float GetAxis(string axisName) { return 0f; }
    }
}
