/*
 * Smooths one networked float. Direction updates are rates that move an internal current value,
 * while a separate smoothed value eases toward it and is what Value returns. Update integrates the
 * slipped rate over the fixed time since the last step, bleeds in any error recorded by
 * HandlePosition, then moves the smoothed value with AccLerp while moving or DecLerp when the rate
 * is zero. InitValue sets both values at once; the Value setter moves only the current value.
 */
using UnityEngine;

namespace EVLETEC.Wonderland.Net
{
    public class SynchedFloat : SynchedValue<float>
    {
        public SynchedFloat()
        {
            Slip = 0.2f;
            AccLerp = 0.5f;
            DecLerp = 0.03f;
        }

        private float _lastPing;
        private float _lastContinue;

        private float _currentValue;

        /// <summary>
        /// Stores the new rate and returns how far it carries the value over the stored ping;
        /// ValueProjection calls GetDept first so the debt still uses the old rate.
        /// </summary>
        private float SeeFuture(float varSecond)
        {
            _lastVarSecond = varSecond;
            return varSecond * _lastPing;
        }

        /// <summary>
        /// Undoes the projection previously made with the old rate.
        /// </summary>
        private float GetDept() => -_lastVarSecond * _lastPing;

        /// <summary>
        /// Example: old rate 0, new rate 2, ping 0.1 and deltaTime 0.02 give a stored ping of 0.12,
        /// so the result is 0 + 0.24.
        /// </summary>
        private float ValueProjection(float varSecond, float ping)
        {
            SetPing(ping);
            return GetDept() + SeeFuture(varSecond);
        }

        private void SetPing(float ping) => _lastPing = ping + Time.deltaTime;

        public override float CurrentValue => _currentValue;

        public override string ToString()
        {
            return $"Ping: {_lastPing}; actualValue: {_currentValue}; direction: {_lastVarSecond}";
        }

        public override float AccLerp { get; set; }

        public override float DecLerp { get; set; }

        private float _lastVarSecond;
        private float _lastVarSecondSlip;
        private float _reduceErr;

        public override float Value
        {
            // Reads the smoothed value, not _currentValue; the setter leaves _lerpValue alone so
            // the visible value glides to the new one.
            get => _lerpValue;
            set
            {
                _currentValue = value;
                _lastVarSecondSlip = 0f;
                _reduceErr = 0f; // an error measured before the value was set no longer applies
            }
        }

        public override void AddValue(float value)
        {
            _currentValue += value;
        }

        public override float NextValue => _currentValue + NextMove;

        public override float NextMove => _lastVarSecond * _lastPing;

        private float _lerpValue;

        public override void InitValue(float value)
        {
            Value = value;
            _lerpValue = value;
        }

        public override void HandleDirection(float value)
        {
            if (value != _lastVarSecond)
            {
                // A changed rate shifts the value by the rate difference times ping instead of
                // integrating; resetting _lastContinue keeps the next Update from integrating the
                // elapsed interval with the new rate.
                _currentValue += ValueProjection(value, _lastPing);
                _lastContinue = Time.fixedTime;
                return;
            }

            Update(_lastPing - Time.deltaTime); // the stored ping has its deltaTime added already
        }

        public override void Update(float ping, float accuracy = 0.1f)
        {
            SetPing(ping);

            if (Slip > 0f)
            {
                // With Slip 0.2 the applied rate covers a fifth of the gap to the target rate per
                // call.
                _lastVarSecondSlip = Mathf.Lerp(_lastVarSecondSlip, _lastVarSecond, Slip);
            }
            else
            {
                _lastVarSecondSlip = _lastVarSecond;
            }

            _currentValue += _lastVarSecondSlip * (Time.fixedTime - _lastContinue);
            _lastContinue = Time.fixedTime;

            // Corrects only while moving, by Slip times deltaTime of the remaining error per step:
            // error 1, Slip 0.2, deltaTime 0.02 apply 0.004. A remainder under 0.01 is dropped.
            if (_reduceErr != 0f && Mathf.Abs(_lastVarSecondSlip) > 0.01f)
            {
                var err = (_reduceErr * Slip * Time.deltaTime);
                _currentValue += err;
                _reduceErr -= err;

                if (Mathf.Abs(_reduceErr) < 0.01f)
                {
                    _reduceErr = 0f;
                }
            }

            // Inside accuracy the smoothed value stops moving, so it can rest up to accuracy away.
            if (Mathf.Abs(_lerpValue - _currentValue) > accuracy)
            {
                _lerpValue = Mathf.Lerp(_lerpValue, _currentValue, _lastVarSecond != 0f ? AccLerp : DecLerp);
            }
        }

        public override void HandlePosition(float value)
        {
            // Replaces any earlier error with the gap to the reported value; Update folds it in
            // gradually.
            _reduceErr = value - _currentValue;
        }
    }
}
