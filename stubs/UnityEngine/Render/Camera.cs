// Stand-in for Unity's Camera: a perspective projection (looking along transform.forward) over the Screen's pixels.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)Math.Round(pixelRect.width);
        public int pixelHeight => (int)Math.Round(pixelRect.height);
        public float aspect => pixelRect.width / pixelRect.height;

        float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // The ray starts on the near plane; z of the point is ignored.
        public Ray ViewportPointToRay(Vector3 position)
        {
            float t = TanHalfFov;
            Vector3 local = new Vector3((position.x * 2f - 1f) * t * aspect, (position.y * 2f - 1f) * t, 1f) * nearClipPlane;
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect p = pixelRect;
            return ViewportPointToRay(new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, 0f));
        }

        // Pixel coordinates from the bottom-left of the screen; z is the depth along the view direction, in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalfFov;
            float nx = local.x / (local.z * t * aspect);
            float ny = local.y / (local.z * t);
            Rect p = pixelRect;
            return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, local.z);
        }
    }
}
