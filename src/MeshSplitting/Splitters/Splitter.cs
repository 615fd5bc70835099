
/*
 * A trigger volume that cuts objects. When a collider enters, the first script on that object
 * implementing ISplitable is told to split against this object's transform.
 */
namespace MeshSplitting.Splitters
{
    using System;
    using UnityEngine;
    using MeshSplitting.Splitables;
    using MeshSplitting.SplitterMath;

    [AddComponentMenu("Mesh Splitting/Splitter")]
    [RequireComponent(typeof(Collider))]
    public class Splitter : MonoBehaviour
    {
        protected Transform _transform;

        protected virtual void Awake()
        {
            _transform = GetComponent<Transform>();
            // Forcing a trigger makes overlaps call OnTriggerEnter instead of producing physical
            // collisions.
            GetComponent<Collider>().isTrigger = true;
        }

        void OnTriggerEnter(Collider other)
        {
            MonoBehaviour[] components = other.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour script in components)
            {
                ISplitable splitable = script as ISplitable;
                if (splitable != null)
                {
                    SplitObject(splitable, other.gameObject);
                    // Only one splitable per entering object is split.
                    break;
                }
            }
        }

        /// <summary>
        /// This is the override point for subclasses. The default ignores go.
        /// </summary>
        protected virtual void SplitObject(ISplitable splitable, GameObject go)
        {
            splitable.Split(_transform);
        }
    }
}
