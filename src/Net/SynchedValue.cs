/*
 * Abstract contract for a value of type T with lerp factors, current, next and target values. Its
 * Update takes a ping and an accuracy that defaults to 0.1. Only Slip has a default
 * implementation.
 */
namespace EVLETEC.Wonderland.Net
{
    public abstract class SynchedValue<T>
    {
        public virtual float Slip { get; set; }

        public abstract float AccLerp { get; set; }

        public abstract float DecLerp { get; set; }

        public abstract T CurrentValue { get; }

        public abstract T Value { get; set; }

        public abstract T NextValue { get; }

        public abstract T NextMove { get; }

        public abstract void AddValue(T value);

        public abstract void InitValue(T value);

        public abstract void HandleDirection(T value);

        public abstract void HandlePosition(T value);

        public abstract void Update(float ping, float accuracy = 0.1f);
    }
}
