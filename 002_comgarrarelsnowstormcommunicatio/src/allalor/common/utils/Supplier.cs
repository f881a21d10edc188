/*
 * Holds a value behind an abstract Value getter. Suppliers.Memoize wraps a factory in a Lazy<T>,
 * so the factory runs on the first read of Value and later reads return that same result.
 */
using System;

namespace allalor.common.utils
{
    public abstract class Supplier<T>
    {
        public abstract T Value { get; }
    }

    public static class Suppliers
    {
        /// <summary>A supplier that computes its value on the first read and keeps it.</summary>
        public static Supplier<T> Memoize<T>(Func<T> factory)
        {
            return new MemoizingSupplier<T>(factory);
        }

        private sealed class MemoizingSupplier<T> : Supplier<T>
        {
            /// <summary>
            /// A Lazy&lt;T&gt; built from only a factory uses its default thread mode, so
            /// concurrent first reads run the factory once.
            /// </summary>
            private readonly Lazy<T> _value;

            public MemoizingSupplier(Func<T> factory)
            {
                _value = new Lazy<T>(factory);
            }

            public override T Value
            {
                get { return _value.Value; }
            }
        }
    }
}
