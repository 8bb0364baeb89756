// Stand-in for UnityEngine.Camera (Unity is not on these machines): its fields and a plain projection over the whole screen, nothing is rendered.
using System.Linq;
using UnityEngine.Internal;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2 }

    /// <summary>
    /// A camera that looks along its transform's forward. Screen points have their origin at the bottom left of the
    /// whole screen (Screen.width by Screen.height) and z is the distance in front of the camera along its forward.
    /// </summary>
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public TransparencySortMode transparencySortMode = TransparencySortMode.Default;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Engine.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); }
        }

        public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        /// <summary>Half the height and half the width of the view, in world units, at distance z in front of the camera.</summary>
        void HalfSize(float z, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            halfWidth = halfHeight * aspect;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            HalfSize(position.z, out var halfWidth, out var halfHeight);
            var ndcX = Screen.width == 0 ? 0f : position.x / Screen.width * 2f - 1f;
            var ndcY = Screen.height == 0 ? 0f : position.y / Screen.height * 2f - 1f;
            var local = new Vector3(ndcX * halfWidth, ndcY * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            HalfSize(local.z, out var halfWidth, out var halfHeight);
            var ndcX = halfWidth == 0f ? 0f : local.x / halfWidth;
            var ndcY = halfHeight == 0f ? 0f : local.y / halfHeight;
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>The ray from the near plane through that screen point (z is ignored): from the eye for a
        /// perspective camera, along the forward for an orthographic one.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
