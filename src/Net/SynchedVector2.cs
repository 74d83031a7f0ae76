/*
 * Drives a 2D networked value with two independent SynchedFloat axes, forwarding tuning,
 * direction, position and Update calls to both. The last direction given to HandleDirection yields
 * an angle in degrees about the z axis, which Rotate uses to ease a Transform's rotation. Distance
 * pushed in through AddValue is tracked so ApplyCollisions can tolerate local movement before
 * snapping, and both ApplyCollisions and HandlePosition call InitValue to snap when the local
 * value is too far from a given position.
 */
using UnityEngine;

namespace EVLETEC.Wonderland.Net
{
    public class SynchedVector2 : SynchedValue<Vector2>
    {
        public SynchedVector2()
        {
            Slip = 0.2f;
            AccLerp = 0.5f;
            DecLerp = 0.03f;
        }

        /// <summary>
        /// InitValue runs after tuning so each axis starts with its current and smoothed values
        /// equal.
        /// </summary>
        public SynchedVector2(Vector2 startAt)
        {
            Slip = 0.2f;
            AccLerp = 0.5f;
            DecLerp = 0.03f;
            InitValue(startAt);
        }

        public float Angle
        {
            get
            {
                // With no direction the angle is 0, so the rotation faces along the y axis.
                if (CurrentDirection == Vector2.zero)
                {
                    return 0f;
                }

                // Measured from the y axis, counter-clockwise positive: direction (0,1) gives 0,
                // (1,0) gives -90.
                return Mathf.Atan2(-CurrentDirection.x, CurrentDirection.y) * 180 / Mathf.PI;
            }
        }

        public Quaternion AngleAxis => Quaternion.AngleAxis(Angle, Vector3.forward);

        /// <summary>
        /// Sum of magnitudes added through AddValue; it widens the ApplyCollisions tolerance,
        /// decays there by Slip and is cleared by InitValue.
        /// </summary>
        private float _lastAddedDistance;

        public void Rotate(Transform trf, float lerp = 0.2f)
        {
            trf.rotation = Quaternion.Lerp(trf.rotation, AngleAxis, lerp);
        }

        private SynchedFloat _x = new SynchedFloat();
        private SynchedFloat _y = new SynchedFloat();

        public override Vector2 CurrentValue => new Vector2(_x.CurrentValue, _y.CurrentValue);

        public Vector2 CurrentDirection { get; protected set; }

        /// <summary>
        /// Example: passValue 1 and 0.5 added gives a snap only beyond 1.5. Returns true when it
        /// snapped; otherwise the allowance shrinks toward zero.
        /// </summary>
        public bool ApplyCollisions(Vector2 objectPosition, float passValue = 1f)
        {
            if (Vector2.Distance(CurrentValue, objectPosition) > passValue + _lastAddedDistance)
            {
                InitValue(objectPosition);
                return true;
            }

            if (_lastAddedDistance > 0.01f)
            {
                _lastAddedDistance = Mathf.Lerp(_lastAddedDistance, 0f, Slip);
            }

            return false;
        }

        public void HandlePosition(Vector2 value, float distanceTp)
        {
            // Compares against the smoothed value, not CurrentValue; within distanceTp the gap is
            // recorded as error for gradual correction.
            if (Vector2.Distance(value, new Vector2(_x.Value, _y.Value)) > distanceTp)
            {
                InitValue(value);
                return;
            }
            HandlePosition(value);
        }

        public override string ToString()
        {
            return "x: [" + _x + "]; y: [" + _y + "]";
        }

        /// <summary>
        /// Getters read the x axis only; setters write both axes together, so x stands for both.
        /// </summary>
        public override float AccLerp
        {
            get { return _x.AccLerp; }
            set
            {
                _x.AccLerp = value;
                _y.AccLerp = value;
            }
        }

        public override float DecLerp
        {
            get { return _x.DecLerp; }
            set
            {
                _x.DecLerp = value;
                _y.DecLerp = value;
            }
        }

        public override float Slip
        {
            get { return _x.Slip; }
            set
            {
                _x.Slip = value;
                _y.Slip = value;
            }
        }

        public override Vector2 Value
        {
            get { return new Vector2(_x.Value, _y.Value); }
            set
            {
                _x.Value = value.x;
                _y.Value = value.y;
            }
        }

        public override void AddValue(Vector2 value)
        {
            _x.AddValue(value.x);
            _y.AddValue(value.y);
            _lastAddedDistance += value.magnitude;
        }

        public override Vector2 NextValue => new Vector2(_x.NextValue, _y.NextValue);

        public override Vector2 NextMove => new Vector2(_x.NextMove, _y.NextMove);

        public override void InitValue(Vector2 value)
        {
            _x.InitValue(value.x);
            _y.InitValue(value.y);
            _lastAddedDistance = 0f;
        }

        public override void Update(float ping, float accuracy = 0.1F)
        {
            _x.Update(ping, accuracy);
            _y.Update(ping, accuracy);
        }

        public override void HandleDirection(Vector2 value)
        {
            // Kept as given and used only for Angle.
            CurrentDirection = value;
            _x.HandleDirection(value.x);
            _y.HandleDirection(value.y);
        }

        public override void HandlePosition(Vector2 value)
        {
            _x.HandlePosition(value.x);
            _y.HandlePosition(value.y);
        }
    }
}
