using UnityEngine;

namespace MeshSplitting.Demo
{
    public class DestroyLimitY : MonoBehaviour {
        private Transform _transform;
        public float YValue = -1;
        /// <summary>
        /// Initialize components references
        /// </summary>
        void Awake () {
            _transform = GetComponent<Transform>();
        }
	
        /// <summary>
        /// Each frame, if need, delete object
        /// </summary>
        void Update () {
            // Inclusive, so an object exactly at YValue (default -1) is destroyed too.
            if (_transform.position.y <= YValue)
                Destroy(gameObject);
        }
    }
}
