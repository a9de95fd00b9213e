/*
 * Static helpers for the game: shuffling arrays, converting between screen, UI and world
 * positions, sampling cubic Hermite splines, building strip meshes, and small utilities for enums,
 * CSV lines, layers, materials, localisation and picking the object under the cursor. All spline
 * methods share one basis, in which the segment between points[a] and points[a+1] is blended with
 * tangents[a] and tangents[a+1], and GetHermiteSplineFromTransforms builds those arrays from scene
 * transforms. The mesh builders form a chain: CreateMeshBetweenTwoPoints calls
 * GenerateMeshWithTransparency, which builds the geometry with GenerateMesh and then adds vertex
 * alpha. Picking uses FlipperManager's cameras and camera offset.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Linq;

/// <summary>
/// A static class of various helper functions used by the game.
/// </summary>
namespace Briteto
{
    public static class HelperFunctions
    {
        /// <summary>
        /// The two arrays run in parallel: tangents[i] belongs to points[i], and the spline methods
        /// need both arrays to have the same length.
        /// </summary>
        public struct HermiteSpline
        {
            public Vector3[] points;
            public Vector3[] tangents;
        }

        public static void ShuffleArray<T>(ref T[] array)
        {
            for (int i = 0; i < array.Length - 1; i++)
            {
                // Random.Range(int, int) excludes its upper bound, so index can be any element of
                // the array, the last one included.
                int index = Random.Range(0, array.Length);

                T temp = array[i];
                array[i] = array[index];
                array[index] = temp;
            }
        }
        
        public static void ShuffleJaggedArray<T>(ref T[][] array)
        {
            for (int i = 0; i < array.Length - 1; i++)
            {
                for (int j = 0; j < array[i].Length - 1; j++)
                {
                    // Picks a random row, then a random column within that row, so elements can
                    // move between rows of different lengths while each row keeps its own length.
                    int first = Random.Range(0, array.Length);
                    int second = Random.Range(0, array[first].Length);

                    T temp = array[i][j];
                    array[i][j] = array[first][second];
                    array[first][second] = temp;
                }
            }
        }

        public static void ResetLocalTransform(Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Gets the point of intersection between a ray and a plane.
        /// </summary>
        /// <param name="ray">A ray continuing into a plane.</param>
        /// <param name="plane">A plane struct.</param>
        public static Vector3 GetRayPlaneIntersection(Ray ray, Plane plane)
        {
            // Unity's Plane holds the points where Dot(normal, p) + distance == 0; solving that
            // for origin + direction * t gives t = -(d2 / d1), and t is negative when the plane
            // lies behind the ray origin.
            float d1 = Vector3.Dot(plane.normal, ray.direction);
            float d2 = Vector3.Dot(plane.normal, ray.origin) + plane.distance;
            float t = -(d2 / d1);

            Vector3 intersection = ray.origin + (ray.direction * t);
            return intersection;
        }

        public static Vector3 GetMouseWorldPositionAtZ(Camera camera, float z)
        {
            Vector3 point = Input.mousePosition;
            // ScreenToWorldPoint reads z as a distance in front of the camera, so subtracting the
            // camera's z places the result on world plane z when the camera looks along the world
            // z axis. Example: a camera at z -10 and a target of z 0 give a distance of 10.
            point.z = z - camera.transform.position.z;
            Vector3 worldPosition = camera.ScreenToWorldPoint(point);
            return worldPosition;
        }

        /// <summary>
        /// Works like GetMouseWorldPositionAtZ, but for any screen position the caller passes in.
        /// </summary>
        public static Vector3 GetWorldPosAtInput(Camera camera, Vector3 pos, float z)
        {
            Vector3 point = pos;
            point.z = z - camera.transform.position.z;
            Vector3 worldPosition = camera.ScreenToWorldPoint(point);
            return worldPosition;
        }

        public static Vector3 GetUIPositionInWorldAtZ0(GameObject UIObj, Camera camera)
        {
            // The UI object's transform position is treated as screen coordinates, then projected
            // to world depth z 0 in the same way as GetMouseWorldPositionAtZ.
            Vector3 point = UIObj.transform.position;
            point.z = 0.0f - camera.transform.position.z;
            Vector3 worldPosition = camera.ScreenToWorldPoint(point);
            return worldPosition;
        }

        public static Vector3 GetUIPositionInWorld(GameObject UIObj, Camera camera)
        {
            // No camera conversion happens here; the UI transform position is returned with only
            // its z flattened to 0.
            Vector3 point = UIObj.transform.position;
            point.z = 0.0f;
            return point;
        }

        /// <summary>
        /// Returns the closest point on a 3D line segment (A -> B) from a point (P).
        /// </summary>
        /// <param name="A">Start point of the line segment.</param>
        /// <param name="B">End point of the line segment.</param>
        /// <param name="P">Point being a distance from the line segment.</param>
        public static Vector3 GetClosestPointOnLine(Vector3 A, Vector3 B, Vector3 P)
        {
            Vector3 AP = P - A;
            Vector3 AB = B - A;

            // Get the squared magnitude.
            float AB2 = AB.sqrMagnitude;

            // If the start and end positions are the same, return A.
            if (AB2 == 0f)
            {
                return A;
            }
            else
            {
                float APB = Vector3.Dot(AB, AP);
                // Projects P onto AB and clamps the fraction to the segment. Example: A (0,0,0), B
                // (2,0,0) and P (3,1,0) give a dot product of 6 and AB2 of 4; the fraction 1.5
                // clamps to 1, so the method returns B.
                float t = Mathf.Clamp(APB / AB2, 0, 1f);
                return A + (t * (B - A));
            }
        }

        public static Vector3 GetScreenPositionFromWorld(Vector3 worldPosition)
        {
            // Always converts through Camera.main.
            return Camera.main.WorldToScreenPoint(worldPosition);
        }

        /// <summary>
        /// Used to calculate the z rotation of a 2d sprite from a direction vector.
        /// </summary>
        /// <param name="direction">Direction to aim the sprite towards.</param>
        public static float GetSpriteZRotationFromDirection(Vector3 direction)
        {
            float currentAngle;

            // Horizontal direction.
            if (direction.y == 0)
            {
                // Right.
                if (direction.x >= 0)
                {
                    currentAngle = 0;
                }
                else
                {
                    currentAngle = Mathf.PI;
                }
            }
            else
            {
                // Vertical direction.
                if (direction.x == 0)
                {
                    // Up.
                    if (direction.y >= 0)
                    {
                        currentAngle = Mathf.PI / 2;
                    }
                    else
                    {
                        currentAngle = -Mathf.PI / 2;
                    }
                }
                else
                {
                    if (direction.x < 0)
                    {
                        // Atan only covers -90 to 90 degrees, so directions pointing left add PI.
                        // Example: (-1, 1) gives PI + Atan(-1) = 0.75 PI, which is 135 degrees.
                        // Results lie between -90 and 270 degrees, and a zero vector gives 0.
                        currentAngle = Mathf.PI + Mathf.Atan(direction.y / direction.x);
                    }
                    else
                    {
                        currentAngle = Mathf.Atan(direction.y / direction.x);
                    }
                }
            }

            float degrees = currentAngle * 180 / Mathf.PI;

            return degrees;
        }

        public static Vector3 GetPointOnSpline(float t, Vector3[] points, Vector3[] tangents)
        {
            // Convert position to match number of values in array.
            int transformLength = points.Length - 1;
            // Maps a global t in [0, 1] across all segments. Example: 3 points make 2 segments, so
            // t 0.75 becomes posIndex 1.5, segment a = 1 and local t 0.5. A t of 1 clamps to
            // segment 1 at local t 1 and returns points[2].
            float posIndex = t * transformLength;
            
            // At the end (t = 1) the last segment is taken at its end.
            int a = Mathf.Min(Mathf.FloorToInt(posIndex), transformLength - 1);
            t = posIndex - a;

            float t2 = t * t;
            float t3 = t2 * t;
            
            // Cubic Hermite basis: (2t³-3t²+1) weights points[a], (t³-2t²+t) weights tangents[a],
            // (-2t³+3t²) weights points[a+1] and (t³-t²) weights tangents[a+1]. The method needs
            // at least two points.
            return (((((2.0f * t3) - (3.0f * t2)) + 1.0f) * points[a]) + ((t3 - (2.0f * t2)) + t) * tangents[a]) + (((-2.0f * t3) + (3.0f * t2)) * points[a+1]) + (((t3 - t2) * tangents[a+1]));
        }

        /// <summary>
        /// Returns the direction that a point on a spline is facing.
        /// </summary>
        public static Vector3 GetTangentOnSpline(float t, Vector3[] points, Vector3[] tangents)
        {
            int transformLength = points.Length - 1;
            float posIndex = t * transformLength;
            
            int a = Mathf.Min(Mathf.FloorToInt(posIndex), transformLength - 1);
            t = posIndex - a;

            float t2 = t * t;
            // Uses the derivatives of the same basis terms as GetPointOnSpline and normalises the
            // sum, so only the direction is kept.
            return ((((6f * t2) - (6f * t)) * points[a] + ((3f * t2) - (4f * t) + 1f) * tangents[a] + ((-6f * t2) + (6f * t)) * points[a + 1] + ((3f * t2) - (2f * t)) * tangents[a + 1])).normalized;
        }

        /// <summary>
        /// Get the approximate total length of the spline. Not 100% accurate - may be slightly lower than true length.
        /// </summary>
        /// <param name="step">[0 - 1] e.g. 0.2 evaluates at 0.2, 0.4, 0.6, 0.8 and 1.0 instead of stepping every 0.05.</param>

        public static float GetHermiteSplineLength(float step, Vector3[] points, Vector3[] tangents)
        {
            float totalDistance = 0;

            int n1 = 0, n2 = 1;
            
            float t = 0;
            float t2 = 0;
            float t3 = 0;
            

            // With t, t2 and t3 all 0, only the first term remains, so lastPos starts at
            // points[0].
            Vector3 lastPos = (((2 * t3 - 3 * t2 + 1) * points[n1]) + ((t3 - 2 * t2 + t) * tangents[n1]) + ((-2 * t3 + 3 * t2) * points[n2]) + (((t3 - t2) * tangents[n2])));

            while (n2 < points.Length)
            {
                float progress = 0f;
                // Each segment is sampled at step, 2·step and so on, with the last sample clamped
                // to 1, where the basis gives exactly points[n2]. That sample becomes the start of
                // the next segment, so no gap is counted between segments.
                while (progress < 1f)
                {
                    progress += step;
                    if (progress > 1f)
                    {
                        progress = 1f;
                    }

                    t = progress;
                    t2 = t * t;
                    t3 = t2 * t;

                    Vector3 newPos = (((2 * t3 - 3 * t2 + 1) * points[n1]) + ((t3 - 2 * t2 + t) * tangents[n1]) + ((-2 * t3 + 3 * t2) * points[n2]) + (((t3 - t2) * tangents[n2])));
                    // A chord is never longer than the curve it spans, so the total can only fall
                    // short of the true length; a smaller step narrows the gap.
                    totalDistance += (Vector3.Distance(lastPos, newPos));
                    lastPos = newPos;
                }

                n1 += 1;
                n2 += 1;
            }

            return totalDistance;
        }

        /// <summary>
        /// Will find an evenly spaced amount of points along a Hermite Spline defined by a list of points and tangents.
        /// </summary>
        public static List<Vector3[]> GetEquidistantPositionsAlongHermiteSpline(int positionCount, Vector3[] points, Vector3[] tangents, float step = 0.05f)
        {
            float totalDistance = GetHermiteSplineLength(step, points, tangents);
            // Example: a length of 10 and a positionCount of 4 give an interval of 2.5.
            float interval = totalDistance / positionCount;

            List<Vector3[]> positions = new List<Vector3[]>();
            float currentDistance = 0;

            int n1 = 0, n2 = 1;

            float t = 0;
            float t2 = 0;
            float t3 = 0;

            Vector3 lastPos = points[n1];

            // Each entry is {position, direction}. The first entry uses the raw tangents[0], which
            // is not normalised, while later entries use the normalised chord direction.
            positions.Add(new Vector3[2] { lastPos, tangents[n1]});

            while (n2 < points.Length)
            {
                float progress = 0;
                while (progress < 1f)
                {
                    progress += step;
                    if (progress > 1f)
                    {
                        progress = 1f;
                    }

                    t = progress;
                    t2 = t * t;
                    t3 = t2 * t;

                    Vector3 newPos = (((2 * t3 - 3 * t2 + 1) * points[n1]) + ((t3 - 2 * t2 + t) * tangents[n1]) + ((-2 * t3 + 3 * t2) * points[n2]) + (((t3 - t2) * tangents[n2])));
                    currentDistance += Vector3.Distance(lastPos, newPos);
                    // Positions fall on sample points rather than exactly on interval marks.
                    // Subtracting interval carries the overshoot into the next gap, so the spacing
                    // stays close to interval on average. step sets the sampling for both the
                    // length estimate and this walk.
                    if (currentDistance >= interval)
                    {
                        positions.Add(new Vector3[2] { newPos, (newPos - lastPos).normalized });
                        currentDistance -= interval;
                    }

                    lastPos = newPos;
                }

                n1 += 1;
                n2 += 1;
            }

            return positions;
        }

        /// <summary>
        /// Return the positions along a Hermite Spline. Not guaranteed to be evenly spaced.
        /// </summary>
        public static List<Vector3[]> GetPointsAlongHermiteSpline(int positionCount, Vector3[] points, Vector3[] tangents)
        {
            List<Vector3[]> positions = new List<Vector3[]>();

            int n1 = 0, n2 = 1;

            float t = 0;
            float t2 = 0;
            float t3 = 0;

            Vector3 lastPos = points[n1];

            positions.Add(new Vector3[2] { lastPos, tangents[n1] });

            while (n2 < points.Length)
            {
                float progress = 0;
                while (progress < 1f)
                {
                    // Each segment is split into positionCount equal steps of its local t, not of
                    // distance, so the spacing follows the tangents. Example: 3 points and a
                    // positionCount of 4 give 1 + 2 × 4 = 9 entries.
                    progress += (1f / positionCount);
                    if (progress > 1f)
                    {
                        progress = 1f;
                    }

                    t = progress;
                    t2 = t * t;
                    t3 = t2 * t;

                    Vector3 newPos = (((2 * t3 - 3 * t2 + 1) * points[n1]) + ((t3 - 2 * t2 + t) * tangents[n1]) + ((-2 * t3 + 3 * t2) * points[n2]) + (((t3 - t2) * tangents[n2])));
                    
                    positions.Add(new Vector3[2] { newPos, (newPos - lastPos).normalized });

                    lastPos = newPos;
                }

                n1 += 1;
                n2 += 1;
            }

            return positions;
        }

        public static HermiteSpline GetHermiteSplineFromTransforms(Transform[] transforms)
        {
            HermiteSpline hermiteSpline;

            hermiteSpline = new HermiteSpline();
            hermiteSpline.points = new Vector3[transforms.Length];
            hermiteSpline.tangents = new Vector3[transforms.Length];

            for (int i = 0; i < transforms.Length; i++)
            {
                Transform t = transforms[i];
                hermiteSpline.points[i] = t.position;
                // The transform's forward direction sets the tangent's direction and its local z
                // scale sets the tangent's length, so a larger z scale keeps the curve on that
                // direction for longer near the node.
                hermiteSpline.tangents[i] = t.forward * t.localScale.z;
            }

            return hermiteSpline;
        }

        public static Vector3 WorldToUIPosition(Camera mainCamera, Camera uiCamera, Vector3 worldPosition)
        {
            // Viewport coordinates from 0 to 1 mean the same on both cameras, so they carry the
            // position from the main camera's view into the UI camera's world space.
            Vector3 viewportPos = mainCamera.WorldToViewportPoint(worldPosition);
            Vector3 uiPos = uiCamera.ViewportToWorldPoint(viewportPos);
            return uiPos;
        }

        public static Vector3 ScreenToWorldPosition(Camera mainCamera, RectTransform rect, float scaleFactor)
        {
            Vector3 point = new Vector3();
            // Adds the anchored position scaled by the screen size to the world position scaled by
            // scaleFactor, then converts the result through Camera.main at depth 0.
            point.x = Screen.width * rect.anchoredPosition.x + rect.position.x * scaleFactor;
            point.y = Screen.height * rect.anchoredPosition.y + rect.position.y * scaleFactor;
            point.z = 0;
            return Camera.main.ScreenToWorldPoint(point);
        }

        /// <summary>
        /// Converts UI Position to World Position.
        /// </summary>
        public static Vector3 UIToWorldPosition(Camera mainCamera, Camera uiCamera, Vector3 uiPosition)
        {
            Vector3 viewportPos = uiCamera.WorldToViewportPoint(uiPosition);
            // The inverse of WorldToUIPosition. The viewport z, which is the distance from the UI
            // camera, is reused as the distance from the main camera.
            Vector3 worldPos = mainCamera.ViewportToWorldPoint(viewportPos);
            return worldPos;
        }

        /// <summary>
        /// Converts Screen Position to UI Position.
        /// </summary>
        public static Vector3 ScreenToUIPosition(Camera uiCamera, Vector3 screenPosition)
        {
            Vector3 world = uiCamera.ScreenToWorldPoint(screenPosition);
            // The result is in the UI camera's local space, not in world space.
            Vector3 local = uiCamera.transform.worldToLocalMatrix.MultiplyPoint(world);
            return local;
        }

        /// <summary>
        /// Converts the mouse position to world position without changing the z axis.
        /// </summary>
        public static Vector3 OrthoMouseToWorldZ0()
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // For an orthographic camera looking along z, the ray's origin already holds the world
            // x and y under the cursor, so only z is replaced.
            return new Vector3(ray.origin.x, ray.origin.y, 0);
        }

        #region Enums

        public static T ParseEnum<T>(string value)
        {
            // The match is case-insensitive. Enum.Parse also accepts numeric strings and throws
            // ArgumentException for names that are not in T.
            return (T)System.Enum.Parse(typeof(T), value, true);
        }

        #endregion
 
        /// <summary>
        /// Clamps an integer value to a certain range. If the value exceeds the range it's wrapped.
        /// </summary>
        public static int WrapInt(int x, int x_min, int x_max)
        {
            // The result lies in [x_min, x_max), with x_max excluded. Adding the range before the
            // second % turns C#'s negative remainders positive. Example: x -1 with a range of 0 to
            // 3 gives -1 % 3 = -1, then +3 = 2, and 2 % 3 = 2.
            x = (((x - x_min) % (x_max - x_min)) + (x_max - x_min)) % (x_max - x_min) + x_min;
            return x;
        }

        #region I/O

        public static string[] SplitCsvLine(string line)
        {
            // Each match is one field plus its optional comma: an empty field before a comma, a
            // quoted field whose "" pairs stay doubled, or unquoted text up to a comma or line
            // break. Only the named group x is captured, so it is Groups[1]. Example: a,"b,c",,d
            // gives a, b,c, an empty string and d; a trailing comma adds no empty field.
            return (from System.Text.RegularExpressions.Match m in Regex.Matches(line,
                @"(((?<x>(?=[,]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
                RegexOptions.ExplicitCapture)
                    select m.Groups[1].Value).ToArray();
        }
        #endregion

        public static void SetLayerRecursively(this GameObject go, string layer)
        {
            // The loop covers go itself and its inactive children, because GetComponentsInChildren
            // is called with true.
            int layerID = LayerMask.NameToLayer(layer);

            foreach (var child in go.GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = layerID;
            }
        }

        // Character customisation
        public static string GetCustomisationCategoryResourcesPath(CharacterCustomisationCategory category)
        {
            // Example: a category value X gives "CharacterCustomisation/X/", and the trailing
            // slash lets callers append an item name.
            string path = "CharacterCustomisation/" + category.ToString() + "/";
            return path;
        }

        // Skin
        public static void ConvertToMeshRenderer(this SkinnedMeshRenderer skinnedMeshRenderer, GameObject conversionTargetObj, bool destroyImmediate = false)
        {
            // The target gets new MeshFilter and MeshRenderer components that share the skinned
            // renderer's material and mesh; assigning sharedMesh does not copy the mesh.
            MeshFilter meshFilter = (MeshFilter)conversionTargetObj.AddComponent(typeof(MeshFilter));
            MeshRenderer meshRenderer = (MeshRenderer)conversionTargetObj.AddComponent(typeof(MeshRenderer));

            meshRenderer.sharedMaterial = skinnedMeshRenderer.sharedMaterial;
            meshFilter.sharedMesh = skinnedMeshRenderer.sharedMesh;

            FixMeshCenter(meshFilter.sharedMesh);

            // DestroyImmediate removes the component at once, which edit-mode code needs; Destroy
            // waits until the end of the current frame.
            if (destroyImmediate)
            {
                MonoBehaviour.DestroyImmediate(skinnedMeshRenderer);
            }
            else
            {
                MonoBehaviour.Destroy(skinnedMeshRenderer);
            }
        }

        /// <summary>
        /// Ensures the mesh center is at the world origin, updates vertice positions accordingly.
        /// </summary>
        public static void FixMeshCenter(this Mesh mesh)
        {
            var vertices = mesh.vertices;

            // Every vertex moves by the same offset, so the mesh keeps its shape and only its
            // pivot moves.
            var averagePos = Math3d.GetMeshAvgPos(mesh);

            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i] = vertices[i] - averagePos;
            }

            mesh.vertices = vertices;

            // Recomputes the bounds so that culling matches the moved vertices.
            mesh.RecalculateBounds();
        }

        // Localisation
        public static string Localise(this string localiseCode)
        {
            return LocalisationManager.Get(localiseCode);
        }

        public static string Localise(this string localiseCode, string prefix, string suffix)
        {
            // The lookup key is prefix + code + suffix. Example: prefix "menu_", code "play" and
            // suffix "_title" look up "menu_play_title".
            return LocalisationManager.Get(prefix + localiseCode + suffix);
        }

        /// <summary>
        /// Gets the object under the cursor
        /// </summary>
        public static GameObject ObjectUnderClick()
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;

            // hard coded offset :D
            float radius = 0.000666f * -FlipperManager.Instance.smoothCamera.targetOffset.z + 0.833334f;
            // The sphere radius grows linearly as the camera target offset z becomes more
            // negative; an offset z of -500 gives about 0.333 + 0.833 = 1.166. SphereCast returns
            // the first collider hit within 10000 units and does not report colliders the sphere
            // already overlaps at the ray's start.
            if (Physics.SphereCast(ray, radius, out hit, 10000f))
            {
                return hit.collider.gameObject;
            }

            return null;
        }

        public static GameObject ObjectUnderClickUIOverlay()
        {
            // Uses the same sphere radius as ObjectUnderClick, but the ray starts from the UI
            // camera, so it hits colliders in that camera's view.
            Ray ray = FlipperManager.Instance.UiCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;

            // hard coded offset :D
            float radius = 0.000666f * -FlipperManager.Instance.smoothCamera.targetOffset.z + 0.833334f;
            if (Physics.SphereCast(ray, radius, out hit, 10000f))
            {
                return hit.collider.gameObject;
            }

            return null;
        }

        public static Renderer[] GetRenderers(GameObject obj)
        {
            List<Renderer> renderers = new List<Renderer>();
            // Skinned renderers come first, then mesh renderers; inactive children are left out
            // because includeInactive is not passed.
            foreach (var r in obj.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderers.Add(r.GetComponent<Renderer>());
            }

            foreach (var r in obj.GetComponentsInChildren<MeshRenderer>())
            {
                renderers.Add(r.GetComponent<Renderer>());
            }

            return renderers.ToArray();
        }

        public static Material[] GetMaterials(GameObject obj)
        {
            Renderer[] renderers = GetRenderers(obj);

            var materials = new List<Material>();

            for (int i = 0; i < renderers.Length; i++)
            {
                // Renderer.materials returns per-renderer material instances, so changes to the
                // returned materials affect only these renderers.
                for (int j = 0; j < renderers[i].materials.Length; j++)
                {
                    materials.Add(renderers[i].materials[j]);
                }
            }

            return materials.ToArray();
        }
        
        public static Transform SearchHierarchyForBone(Transform current, string name)
        {
            // Searches depth-first, checking each parent before its children, and compares names
            // case-insensitively; it returns the first match, or null when none is found.
            if (current.name.ToLower() == name.ToLower())
                return current;
            for (var i = 0; i < current.childCount; ++i)
            {
                var found = SearchHierarchyForBone(current.GetChild(i), name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static int RandomNoRepeat(int minValue, int maxValue, int previousValue)
        {
            // A range of one value (max is excluded) can only repeat it.
            if (Mathf.Abs(maxValue - minValue) <= 1)
            {
                return minValue;
            }

            int i;
            do
            {
                // Random.Range(int, int) excludes maxValue, and the loop draws again only when it
                // hits previousValue. Example: a range of 0 to 3 with previous 1 returns 0 or 2; a
                // previousValue outside the range never causes a second draw.
                i = UnityEngine.Random.Range(minValue, maxValue);
            }
            while (i == previousValue);
            return i;
        }

        public static GameObject CreateMeshBetweenTwoPoints(Vector3 startPosition, Vector3 endPosition, float intervalDistance, float meshHeight, string meshName, ref Material setMaterial)
        {
            GameObject go = new GameObject(meshName);
            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            // The strip is built from the origin toward endPosition, so placing the object at
            // startPosition lines it up. Its vertex alpha starts fading at 80% of the vertices and
            // moves toward 0.
            filter.mesh = GenerateMeshWithTransparency(startPosition, endPosition, intervalDistance, meshHeight, 80, 0.0f);
            go.transform.position = startPosition;

            // setMaterial is only read, and when it is null no material is assigned.
            if (setMaterial != null)
            {
                var r = go.GetComponent<Renderer>();
                r.material = setMaterial;
            }

            return go;
        }

        /// <summary>
        /// Generate a mesh that fades alpha transparency out based on a percentage of the mesh.
        /// </summary>
        static Mesh GenerateMeshWithTransparency(Vector3 startPosition, Vector3 endPosition, float intervalDistance, float meshThickness, int percentToFadeFrom, float targetFade)
        {
            Mesh mesh = GenerateMesh(startPosition, endPosition, intervalDistance, meshThickness);
            Color[] colors = new Color[mesh.vertices.Length];
            // Example: 20 vertices at 80 percent give index 16 as the start of the fade.
            int indexToStartFade = (int)(colors.Length * (percentToFadeFrom / 100.0f));
            float alpha = 1.0f;

            // When the fade would start at or past the last vertex, the mesh is returned without
            // vertex colours.
            if (indexToStartFade >= colors.Length)
            {
                return mesh;
            }

            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.white;

                // Alpha is computed on even indices and reused for the odd index after it, so both
                // vertices of a cross-section share one alpha. Before the fade start the Lerp
                // fraction is negative, and Mathf.Lerp clamps it, which keeps alpha at 1. Example:
                // with 20 vertices fading from 16, index 18 gets a fraction of 0.5 and an alpha of
                // 0.5 toward a target of 0.
                if (i % 2 == 0)
                {
                    alpha = Mathf.Lerp(1.0f, targetFade, ((i - indexToStartFade) / (float)(colors.Length - indexToStartFade)));
                }

                colors[i].a = alpha;
            }

            mesh.colors = colors;

            return mesh;
        }

        /// <summary>
        /// Generate a mesh that runs between two points using an interval distance between segments.
        /// </summary>
        static Mesh GenerateMesh(Vector3 startPosition, Vector3 endPosition, float intervalDistance, float meshThickness)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            float distance = Vector3.Distance(startPosition, endPosition);
            Vector3 vector = endPosition - startPosition;
            Vector3 directionNormalised = vector.normalized;

            // One vertex pair is placed per interval from the start, so the last pair may fall
            // short of endPosition. Example: a distance of 5 with an interval of 2 gives pairs at
            // 0, 2 and 4.
            int vertexCount = (int)(distance / intervalDistance) + 1;

            // Line normal
            Vector3 normal = new Vector3(-vector.y, vector.x) / Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y);
            // The normal is the direction rotated 90 degrees in the XY plane, so the strip lies
            // flat in XY and is 2 × meshThickness wide.
            Vector3 offset = normal * meshThickness;

            // UVs are the vertex x and y divided by the full width, a planar mapping that repeats
            // the texture every 2 × meshThickness world units.
            float maxUV = meshThickness * 2.0f;

            for (int i = 0; i < vertexCount; i++)
            {
                float endPosDist = i * intervalDistance;
                Vector3 vertexEndPos = directionNormalised * endPosDist;

                Vector3 vertex1 = vertexEndPos + offset;
                Vector3 vertex2 = vertexEndPos - offset;

                vertices.Add(vertex1);
                vertices.Add(vertex2);

                // UVs
                uvs.Add(new Vector2(vertex1.x / maxUV, vertex1.y / maxUV));
                uvs.Add(new Vector2(vertex2.x / maxUV, vertex2.y / maxUV));
            }

            for (int i = 0; i < vertices.Count - 2; i++)
            {
                // Vertices alternate between the two sides of the strip, even on one side and odd
                // on the other. Flipping the order on odd i keeps every triangle wound the same
                // way: i 0 gives 0, 2, 1 and i 1 gives 1, 2, 3. Each extra pair adds two
                // triangles.
                int number = (i % 2) + 1;
                triangles.Add(i);
                triangles.Add(i + (3 - number));
                triangles.Add(i + number);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();

            return mesh;
        }

        static Mesh GenerateMesh(float distance, float vertexInterval, float meshHeight)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            // Builds a strip along +x that starts at the origin, with rows at y +meshHeight and
            // -meshHeight, so its height is 2 × meshHeight.
            int vertexCount = (int)(distance / vertexInterval) + 1;

            // Vertical offset of the two vertex rows
            Vector3 yOffset = new Vector3(0, meshHeight, 0);

            for (int i = 0; i < vertexCount; i++)
            {
                float endPosDist = i * vertexInterval;
                Vector3 vertexEndPos = new Vector3(endPosDist, 0, 0);

                vertices.Add(vertexEndPos + yOffset);
                vertices.Add(vertexEndPos - yOffset);

                uvs.Add(new Vector2(endPosDist / vertexCount, 1.0f));
                uvs.Add(new Vector2(endPosDist / vertexCount, 0.0f));
            }

            for (int i = 0; i < vertices.Count - 2; i++)
            {
                int number = (i % 2) + 1;
                triangles.Add(i);
                triangles.Add(i + (3 - number));
                triangles.Add(i + number);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();
            return mesh;
        }

        public static Vector2 Vector2Rotate(Vector2 v, float degrees)
        {
            // Rotates counterclockwise about z. The Vector2 widens to a Vector3 with z 0 and
            // narrows back afterwards. Example: (1, 0) rotated by 90 gives (0, 1).
            return Quaternion.Euler(0, 0, degrees) * v;
        }

        public static void ApplyMaterialsToPreviewItem(GameObject itemPreview, CharacterCustomisationItem itemData)
        {
            Renderer[] renderers = itemPreview.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                // Renderers whose object name contains "alpha", in any case, get objectData[1];
                // all others get objectData[0]. Both entries must hold Materials, or the cast
                // throws.
                if (renderers[i].gameObject.name.ToLower().Contains("alpha"))
                {
                    renderers[i].material = (Material)itemData.objectData[1];
                }
                else
                {
                    renderers[i].material = (Material)itemData.objectData[0];
                }
            }
        }

        public static void StaticBatchGameObjects(ref List<GameObject> gameObjects, ref GameObject parentObject)
        {
            // Groups renderer objects by shared material, so each batch holds only objects drawn
            // with one material.
            var objectsWithMaterials = new Dictionary<Material, List<GameObject>>();


            for (int i = 0; i < gameObjects.Count; i++)
            {
                var ourRenderers = gameObjects[i].GetComponentsInChildren<MeshRenderer>();

                foreach (var renderer in ourRenderers)
                {
                    var mat = renderer.sharedMaterial;

                    if (!objectsWithMaterials.ContainsKey(mat))
                        objectsWithMaterials.Add(mat, new List<GameObject>());

                    objectsWithMaterials[mat].Add(renderer.gameObject);
                }
            }
            int batchNumber = 0;

            foreach (var meshBatch in objectsWithMaterials)
            {
                var objectArray = meshBatch.Value.ToArray();

                // A material used by only one object is not batched.
                if (objectArray.Length <= 1)
                {
                    continue;
                }
                var go = new GameObject("Batch" + batchNumber + "(" + meshBatch.Key.name + ")");
                // Each batch root sits under parentObject with an identity local transform, and
                // StaticBatchingUtility.Combine uses it as the root of the combined objects; its
                // name reads Batch, then the batch number, then the material name in brackets.
                go.transform.parent = parentObject.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.Euler(Vector3.zero);
                go.transform.localScale = Vector3.one;
                StaticBatchingUtility.Combine(objectArray, go);
                batchNumber++;
            }
        }
    }   
}
