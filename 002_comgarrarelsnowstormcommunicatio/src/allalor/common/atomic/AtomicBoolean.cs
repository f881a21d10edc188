using System.Threading;

namespace allalor.common.atomic
{
    public class AtomicBoolean
    {
        private int _value;

        public AtomicBoolean(bool value)
        {
            _value = value ? 1 : 0;
        }

        public bool Value
        {
            get { return Volatile.Read(ref _value) == 1; }
        }

        /// <summary>
        /// Sets the value to <paramref name="update"/> if it is <paramref name="expect"/>; true when it was set.
        /// </summary>
        public bool CompareAndSet(bool expect, bool update)
        {
            int e = expect ? 1 : 0;
            return Interlocked.CompareExchange(ref _value, update ? 1 : 0, e) == e;
        }

        public void SetValue(bool value)
        {
            Interlocked.Exchange(ref _value, value ? 1 : 0);
        }
    }
}
