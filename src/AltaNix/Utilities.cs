/*
 * Static helpers for Unity code; they keep no state of their own and work only on their arguments
 * and engine globals such as PlayerPrefs, Random, Physics.gravity and the scene hierarchy. They
 * cover hex color parsing, storing a Vector3 as three PlayerPrefs floats, wrapping and trimming
 * text, shuffling arrays, and angle and ballistic math. They also project points between cameras
 * and onto the ground plane, search or restyle a transform hierarchy depth-first, and run an
 * action after a delay as a coroutine.
 */
using UnityEngine;
using System.Globalization;
using System.Collections;

namespace AltaNix
{
    public static class Utilities
    {
        //-----------------------------------------------------------------

        public static Color ParseColor(string data)
        {
            Color color;
            // Delegates to the out overload, so both forms log a bad string and fall back to
            // white.
            Utilities.ParseColor(data, out color);
            return color;
        }

        //-----------------------------------------------------------------

        public static void ParseColor(string data, out Color color)
        {
            // Any exception from hexToColor is caught here, including fewer than six hex digits,
            // non-hex characters or a null string. The error is logged and white is used instead.
            try
            {
                color = Utilities.hexToColor(data);
            }
            catch
            {
                Debug.LogError("Utilities: parse color error: " + data);
                color = Color.white;
            }
        }

        //-----------------------------------------------------------------

        public static Color hexToColor(string hex)
        {
            // Both prefixes are removed wherever they occur; for example "#FF8000" becomes
            // "FF8000", giving r 255, g 128, b 0.
            hex = hex.Replace ("0x", string.Empty);
            hex = hex.Replace ("#", string.Empty);
            byte a = 255;
            byte r = byte.Parse(hex.Substring(0,2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2,2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4,2), NumberStyles.HexNumber);

            // Alpha is read only when exactly eight digits remain, so "FF800080" gives a 128 and
            // six digits stay opaque at 255.
            if(hex.Length == 8)
            {
                a = byte.Parse (hex.Substring (6, 2), NumberStyles.HexNumber);
            }

            // Color32 converts to Color by scaling each byte to 0..1, so 128 becomes about 0.502.
            return new Color32(r,g,b,a);
        }

        //-----------------------------------------------------------------

        public static Vector3 PlayerPrefsGetVector3(string key)
        {
            Vector3 vector = Vector3.zero;
            // Each component has its own key: key "pos" reads "pos-VectorX", "pos-VectorY" and
            // "pos-VectorZ", and a missing key reads as 0.
            vector.x = PlayerPrefs.GetFloat(key + "-VectorX");
            vector.y = PlayerPrefs.GetFloat(key + "-VectorY");
            vector.z = PlayerPrefs.GetFloat(key + "-VectorZ");
            return vector;
        }

        //-----------------------------------------------------------------

        public static void PlayerPrefsSetVector3(string key, Vector3 vector)
        {
            // Uses the same three key suffixes that PlayerPrefsGetVector3 reads.
            PlayerPrefs.SetFloat(key + "-VectorX", vector.x);
            PlayerPrefs.SetFloat(key + "-VectorY", vector.y);
            PlayerPrefs.SetFloat(key + "-VectorZ", vector.z);
        }

        //----------------------------------------------------------------

        public  static string WrapText(string stringToSplit, int wrapLimit)
        {
            // Words are split on single spaces and each is added with a trailing space. When
            // adding the next word would pass wrapLimit, the current line is flushed first. With
            // limit 10, "aaa bbb ccc" checks "aaa bbb ccc" (11) and flushes "aaa bbb ", giving
            // "aaa bbb \r\nccc ".
            string[] sentence = stringToSplit.Split(new char[] { ' ' });
            string wrappedText = string.Empty;
            string textLine = string.Empty;
            foreach (string element in sentence)
            {
                if ((textLine + element).Length > wrapLimit)
                {
                    if(wrappedText == string.Empty)
                    {
                        wrappedText = textLine;
                    }
                    else
                    {
                        wrappedText = wrappedText + "\r\n" + textLine;
                    }
                    
                    textLine = string.Empty;
                }
                textLine = textLine + element + " ";
            }
            // The inner if/else is the body of this if, so a leftover line is appended only when
            // it is non-empty.
            if (textLine.Length > 0)
            if (wrappedText == string.Empty)
            {
                wrappedText = textLine;
            }
            else
            {
                wrappedText = wrappedText + "\r\n" + textLine;
            }
            return wrappedText;
        }

        //----------------------------------------------------------------

        public static void TrimTextMeshToLength(TextMesh textMesh, float length)
        {
            Renderer renderer = textMesh.GetComponent<Renderer>();
            // Characters per world unit are estimated from the rendered width. With 20 characters
            // over 4 units (5 per unit) and length 2, 10 characters are kept. A trailing space is
            // then dropped and "..." is added.
            if (renderer.bounds.size.x >= length)
            {
                float charPerUnit = textMesh.text.Length / renderer.bounds.size.x;
                int charLimit = (int) (charPerUnit * length);
                textMesh.text = textMesh.text.Substring(0, charLimit);
                if(textMesh.text[textMesh.text.Length - 1] == ' ')
                {
                    textMesh.text = textMesh.text.Remove(textMesh.text.Length - 1);
                }
                textMesh.text += "...";
                }
        }

        //----------------------------------------------------------------

        public static void UpdateTextMeshOptimized(TextMesh textMesh, string newText)
        {
            // The text is assigned only when it changes, so calling this every frame with the same
            // string leaves the TextMesh alone.
            if(textMesh.text != newText)
            {
                textMesh.text = newText;
            }
        }
        //----------------------------------------------------------------

        public static void RandomizeArray<T>(T[] array)
        {
            int length = array.Length;
            for (int i = 0; i < length; i++)
            {
                // Integer Random.Range excludes its maximum, so index i swaps with itself or a
                // later slot. This is a Fisher–Yates shuffle.
                int randomIndex = Random.Range(i, length);
                T saveValue = array[i];
                array[i] = array[randomIndex];
                array[randomIndex] = saveValue;
            }
        }

        //-----------------------------------------------------------------

        public static float GetAngle(Vector3 vector1, Vector3 vector2)
        {
            float angle = Vector3.Angle(vector1, vector2);
            // Vector3.Angle is unsigned (0..180), so the sign comes from the cross product's y.
            // For (1,0,0) to (0,0,1) the cross y is -1, giving -90; Mathf.Sign of 0 is 1.
            return angle * Mathf.Sign(Vector3.Cross(vector1, vector2).y);
        }

        //-----------------------------------------------------------------

        public static float CalculateProjectileFiringAngle(float velocity, Vector3 firingPosition, Vector3 targetPosition)
        {
            // The height difference is kept apart and the range is measured only in the XZ plane.
            float yDifferential = targetPosition.y - firingPosition.y;
            Vector2 firingPosition2D = new Vector2(firingPosition.x, firingPosition.z);
            Vector2 targetPosition2D = new Vector2(targetPosition.x, targetPosition.z);
            float xDifferential = Vector2.Distance(firingPosition2D, targetPosition2D);

            float gravity = Mathf.Abs(Physics.gravity.y);
            float xDifferentialPower2 = xDifferential * xDifferential;
            float velocityPower2 = velocity * velocity;
            float velocityPower4 = velocityPower2 * velocityPower2;
            // This is the term under the root in tan θ = (v² − √(v⁴ − g(g·x² + 2·y·v²))) / (g·x).
            // A negative value means this speed cannot reach the target.
            float beneathRadical = velocityPower4 - (gravity * (gravity * xDifferentialPower2 + 2 * yDifferential * velocityPower2));
            if (beneathRadical < 0)
            {
                return 45f; //currently cannot make shot - this is the 50-50 angle
            }
            // Subtracting the root picks the lower of the two arcs. For v 10, g 9.81, x 5, y 0:
            // the root is about 87.1, giving atan(12.86/49.05) ≈ 14.7°.
            float numerator = velocityPower2 - Mathf.Sqrt(beneathRadical);
            float denominator = gravity * xDifferential;
            float angleInRadians = Mathf.Atan(numerator / denominator);
            return angleInRadians * Mathf.Rad2Deg;
        }

        //-----------------------------------------------------------------

        public static Vector3 TranslatePointBetweenCameras(Vector3 sourcePosition, Camera sourceCamera, Camera targetCamera)
        {
            // The result keeps the source point's screen x and y, so it sits at the same screen
            // spot in the target camera's view; the source depth is dropped.
            Vector3 screenPos = sourceCamera.WorldToScreenPoint(sourcePosition);
            screenPos.z = 10f; //distance of the plane from the camera
            return targetCamera.ScreenToWorldPoint(screenPos);
        }

        //-----------------------------------------------------------------

        public static float GetDistanceToPointOnXYPlane(Camera camera, Vector3 screenPoint)
        {
            // Normal (0,1,0) at distance 0 is the world plane y = 0. dist is returned whether or
            // not Raycast reports a hit.
            Vector3 planeNormal = new Vector3(0, 1, 0);
            Ray ray = camera.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(planeNormal, 0);
            float dist;
            plane.Raycast(ray, out dist);
            return dist;
        }

        //-----------------------------------------------------------------

        public static Vector3 GetScreenPointOnXYPlane(Camera camera, Vector3 screenPoint)
        {
            Vector3 planeNormal = new Vector3(0, 1, 0);
            Ray ray = camera.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(planeNormal, 0);
            float dist;
            plane.Raycast(ray, out dist);
            // GetPoint(dist) is where the ray meets y = 0, using the same Raycast as
            // GetDistanceToPointOnXYPlane.
            return ray.GetPoint(dist);
        }

        //-----------------------------------------------------------------

        public static Transform FindRecursive(Transform t, string name)
        {
            // Transform.Find checks t's direct children (or a path) before recursing, so at each
            // level a child match wins over deeper ones. t's own name is never compared, and null
            // is returned when nothing matches.
            Transform result = t.Find(name);            
            if (result)
            {
                return result;
            }

            int count = t.childCount;
            for (int i = 0; i < count; i++)
            {
                result = FindRecursive(t.GetChild(i), name);
                if (result)
                {
                    return result;
                }
            }
            return null;
        }

        //-----------------------------------------------------------------

        public static T[] FindChildrenOfType<T>(GameObject gameObject) where T : Component
        {
            // Walks pre-order: the object's own first component of type T, then each child's
            // subtree in child order. Inactive children are included, and an object with none
            // yields an empty array.
            System.Collections.Generic.List<T> results = new System.Collections.Generic.List<T>();
            T component = gameObject.GetComponent<T>();
            if (component != null)
            {
                results.Add(component);
            }
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                T[] childResults = FindChildrenOfType<T>(gameObject.transform.GetChild(i).gameObject);
                if (childResults != null && childResults.Length > 0)
                {
                    foreach (T childResult in childResults)
                    {
                        results.Add(childResult);
                    }
                }
            }
            return results.ToArray();
        }

        public static T FindObjectOfType<T>(string name) where T: Component
        {
            // GameObject.Find only sees active objects. A missing object logs and returns null,
            // while a found object without T returns null silently.
            GameObject gameObject = GameObject.Find(name);
            if (gameObject == null)
            {
                Debug.LogError("FindObjectOfType: could not find game object named: '" + name + "'");
                return null;
            }
            return gameObject.GetComponent<T>();
        }
        //-----------------------------------------------------------------

        public static void ChangeLayerRecursive(GameObject gameObject, int layer)
        {
            // Sets the layer on the object and then on every descendant, depth-first.
            gameObject.layer = layer;
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                ChangeLayerRecursive(gameObject.transform.GetChild(i).gameObject, layer);
            }
        }

        //--------------------------------------------------------------

        public static void ChangeTagRecursive(GameObject gameObject, string tag)
        {
            // Unity throws if the tag is not defined in the project's tag list.
            gameObject.tag = tag;
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                ChangeTagRecursive(gameObject.transform.GetChild(i).gameObject, tag);
            }
        }

        //-----------------------------------------------------------------

        public static void ChangeColorRecursive(GameObject gameObject, Color color)
        {
            Renderer rendererScript = gameObject.GetComponent<Renderer>();
            if (rendererScript)
            {
                // Reading renderer.material gives each renderer its own material instance, so
                // other users of a shared material keep their color.
                rendererScript.material.color = color;
            }
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                ChangeColorRecursive(gameObject.transform.GetChild(i).gameObject, color);
            }
        }

        //-----------------------------------------------------------------

        public static IEnumerator RunDelayed(System.Action action, float delay)
        {
            // Must be started with StartCoroutine on a MonoBehaviour. WaitForSeconds uses scaled
            // time, so the action waits longer when timeScale is below 1.
            yield return new WaitForSeconds(delay);
            action();
        }
    }
}
