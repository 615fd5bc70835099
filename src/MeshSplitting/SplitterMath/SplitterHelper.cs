
/*
 * Tolerance-based comparisons for mesh splitting: vector equality within a shared epsilon, and a
 * plane-side test for a triangle. The by-value overloads forward to the ref overloads. Those test
 * one axis at a time and return false at the first axis whose difference reaches Threshold.
 */
namespace MeshSplitting.SplitterMath
{
    public static class SplitterHelper
    {
        /// <summary>
        /// This is a public static field, so changing it changes every comparison here at once.
        /// </summary>
        public static float Threshold = 0.00001f;

        public static bool CompareVector2(UnityEngine.Vector2 vecA, UnityEngine.Vector2 vecB)
        {
            return CompareVector2(ref vecA, ref vecB);
        }
        public static bool CompareVector2(ref UnityEngine.Vector2 vecA, ref UnityEngine.Vector2 vecB)
        {
            var tmp = (vecA.x - vecB.x);
            // A difference exactly equal to Threshold already counts as unequal. A gap of 0.000005
            // passes with the default 0.00001.
            if (tmp >= Threshold || tmp <= -Threshold)
                return false;
            tmp = (vecA.y - vecB.y);
            if (tmp >= Threshold || tmp <= -Threshold)
                return false;
            return true;
        }
        public static bool CompareVector3(UnityEngine.Vector3 vecA, UnityEngine.Vector3 vecB)
        {
            return CompareVector3(ref vecA, ref vecB);
        }
        public static bool CompareVector3(ref UnityEngine.Vector3 vecA, ref UnityEngine.Vector3 vecB)
        {
            var tmp = (vecA.x - vecB.x);
            if (tmp >= Threshold || tmp <= -Threshold)
                return false;
            tmp = (vecA.y - vecB.y);
            if (tmp >= Threshold || tmp <= -Threshold)
                return false;
            tmp = (vecA.z - vecB.z);
            if (tmp >= Threshold || tmp <= -Threshold)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the signed side of the first of the three vertices that lies at least Threshold
        /// off the plane. If vertices 0 and 1 are both within it, vertex 2's value is returned
        /// unfiltered and may be near zero. The array needs at least three entries.
        /// </summary>
        public static float GetPlaneSide(PlaneMath plane, UnityEngine.Vector3[] vertices)
        {
            float side = plane.PointSide(vertices[0]);

            if (side <= -Threshold || side >= Threshold)
                return side;
            side = plane.PointSide(vertices[1]);

            if (side <= -Threshold || side >= Threshold)
                return side;
            side = plane.PointSide(vertices[2]);

            return side;
        }
    }
}
