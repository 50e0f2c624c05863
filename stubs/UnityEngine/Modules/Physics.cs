// Stand-in for Unity's Physics raycasts: there are no colliders, so a ray hits nothing.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; }

        /// <summary>The transform of the collider hit; none is.</summary>
        public Transform transform => null;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
