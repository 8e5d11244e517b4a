namespace BrariRo.Utilities
{
    /// <summary>A flag that one thread sets and others read.</summary>
    public class AtomicBoolean
    {
        /// <summary>
        /// volatile makes every read see the latest write, but a Get followed by a Set is not one
        /// atomic step.
        /// </summary>
        private volatile bool _value;

        public AtomicBoolean(bool value)
        {
            _value = value;
        }

        public bool Get()
        {
            return _value;
        }

        public void Set(bool value)
        {
            _value = value;
        }
    }
}
