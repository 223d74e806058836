// Stand-in for the CamBam host program (not the real program): its setting values, as LaserDotter
// uses them.
namespace CamBam.Values
{
    public enum CBValueStates { Default, Value, ForceEvaluate }

    public enum CacheConflictAction { Use_Value_1 }

    public interface ICBValue
    {
        bool IsDefault { get; }
    }

    /// <summary>
    /// A setting that is either default or an explicit value. Cached is the value in use: setting
    /// Value sets it too, SetCache fills it for a default.
    /// </summary>
    public struct CBValue<T> : ICBValue
    {
        T held;
        T cached;

        public CBValue(T value) : this()
        {
            Value = value;
            State = CBValueStates.Value;
        }

        public static CBValue<T> Default
        {
            get { return new CBValue<T>(); }
        }

        public CBValueStates State { get; set; }

        public T Value
        {
            get { return held; }
            set
            {
                held = value;
                cached = value;
            }
        }

        public T Cached
        {
            get { return cached; }
        }

        public bool IsDefault
        {
            get { return State == CBValueStates.Default; }
        }

        public bool IsValue
        {
            get { return State == CBValueStates.Value; }
        }

        public void SetCache(T value)
        {
            cached = value;
        }

        public void SetState(CBValueStates state)
        {
            State = state;
        }
    }
}
