/*
 * Moves a rigidbody from the horizontal and vertical input axes in the object's local frame and
 * applies gravity by hand. Each step's horizontal velocity change is capped at Speed; holding
 * Space zeroes input, which brakes the body toward rest.
 */
using UnityEngine;

namespace MeshSplitting.Demo
{
    [AddComponentMenu("Player/RigidMotor")]
    [RequireComponent(typeof(Rigidbody))]
    public class RigidMotor : MonoBehaviour {

        private Transform _transform;
        private Rigidbody _rigidbody;
        public float Speed = 10.0f; // The walking speed

        // Get needed components
        public new Transform transform {
            get {
                // The component is looked up on first access and then cached, so Awake can use it
                // directly.
                if (_transform == null) _transform = GetComponent<Transform>();
                return _transform;
            }
        }
        public new Rigidbody rigidbody {
            get {
                if (_rigidbody == null) _rigidbody = GetComponent<Rigidbody>();
                return _rigidbody;
            }
        }

        /// <summary>
        /// Initialize RigidMotor
        /// </summary>
        void Awake () {
            rigidbody.freezeRotation = true;
            // Built-in gravity is off because FixedUpdate adds gravity times mass as a force every
            // step; frozen rotation keeps collisions from tipping the body.
            rigidbody.useGravity = false;
        }

        /// <summary>
        /// On each physics step...
        /// </summary>
        void FixedUpdate () {
            var inputVector = Vector3.zero;
            if (Input.GetKey(KeyCode.Space) == false) {
                // Get player controller
                inputVector = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            }
            // Calculation make with the character rotation
            var moveDirection = transform.TransformDirection(inputVector) * Speed;
            // The change needed to reach the target velocity; y is zeroed so that vertical motion
            // comes only from gravity and collisions.
            var velocityChange = moveDirection - rigidbody.velocity;
            velocityChange.y = 0;

            var velocityChangeMagnitude = velocityChange.magnitude;
            // With Speed 10, a needed change of (30,0,40) has magnitude 50 and is scaled to
            // (6,0,8).
            if (Speed < velocityChangeMagnitude)
                velocityChange = velocityChange / velocityChangeMagnitude * Speed;
            rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);
            rigidbody.AddForce(Physics.gravity * rigidbody.mass);
        }
    }
}
