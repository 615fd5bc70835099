// Stand-in for the missing parts of the MeshSplitting asset: the splittable interface and the plane math of the splitter.
using UnityEngine;

namespace MeshSplitting.Splitables
{
    public interface ISplitable
    {
        void Split(Transform splitTransform);
    }
}

namespace MeshSplitting.SplitterMath
{
    // The plane through a point with a normal: n·x = d.
    public class PlaneMath
    {
        public Vector3 Normal;
        public float Distance;

        public PlaneMath(Vector3 point, Vector3 normal)
        {
            Normal = normal.normalized;
            Distance = Vector3.Dot(Normal, point);
        }

        // The signed distance of a point from the plane: positive on the side the normal points to.
        public float PointSide(Vector3 point)
        {
            return Vector3.Dot(Normal, point) - Distance;
        }
    }
}
