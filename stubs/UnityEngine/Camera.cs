// Stand-in for UnityEngine.Camera (Unity can't be had here): Camera.main (the first enabled camera on
// an active object tagged "MainCamera") and real perspective and orthographic projection between world,
// viewport and screen points. The camera looks along its transform's forward and fills the whole
// screen (Screen.width x Screen.height pixels, origin bottom-left); the z of a screen or viewport point
// is the distance along the camera's forward.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        /// <summary>Width over height of the screen the camera fills.</summary>
        public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneGameObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (Component c in go.components)
                        if (c is Camera cam && cam.enabled && !cam.destroyed) return cam;
                }
                return null;
            }
        }

        // Half the height and half the width of the view at a distance along forward.
        void HalfView(float depth, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            halfWidth = halfHeight * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
            HalfView(v.z, out float halfWidth, out float halfHeight);
            return new Vector3(0.5f + v.x / (2f * halfWidth), 0.5f + v.y / (2f * halfHeight), v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            HalfView(position.z, out float halfWidth, out float halfHeight);
            Vector3 v = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            Transform t = transform;
            return t.position + t.rotation * v;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        /// <summary>The ray from the near clip plane through the screen point (its z is ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            viewport.z = nearClipPlane;
            Vector3 onNear = ViewportToWorldPoint(viewport);
            Vector3 direction = orthographic ? transform.forward : onNear - transform.position;
            return new Ray(onNear, direction);
        }
    }
}
