/*
 * Keeps listeners as plain Delegates in the order they were added. Dispatch runs each one over a
 * snapshot of the list. Except for parameterless Actions, each call reads the delegate's Invoke
 * parameters by reflection and builds an argument array position by position. Each argument is
 * coerced to its parameter type, and the call goes through DynamicInvoke.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace FrimaEngine
{
    /// <summary>
    /// A list of listeners of any arity (0 to 4 arguments) raised with loose arguments: missing
    /// arguments are passed as defaults, extra ones dropped, convertible ones converted. Listeners
    /// added or removed during a dispatch take effect on the next one.
    /// </summary>
    public class CustomEvent
    {
        /// <summary>
        /// Duplicates are allowed, so a listener added twice runs twice per dispatch.
        /// </summary>
        private readonly List<Delegate> mListeners = new List<Delegate>();

        /// <summary>Number of listeners.</summary>
        public int Count
        {
            get { return mListeners.Count; }
        }

        /// <summary>
        /// Each typed overload only fixes the delegate type; Invoke later reads the parameters from
        /// that type.
        /// </summary>
        public void AddListener(Action aListener)
        {
            Add(aListener);
        }

        public void AddListener<T1>(Action<T1> aListener)
        {
            Add(aListener);
        }

        public void AddListener<T1, T2>(Action<T1, T2> aListener)
        {
            Add(aListener);
        }

        public void AddListener<T1, T2, T3>(Action<T1, T2, T3> aListener)
        {
            Add(aListener);
        }

        public void AddListener<T1, T2, T3, T4>(Action<T1, T2, T3, T4> aListener)
        {
            Add(aListener);
        }

        public void RemoveListener(Action aListener)
        {
            Remove(aListener);
        }

        public void RemoveListener<T1>(Action<T1> aListener)
        {
            Remove(aListener);
        }

        public void RemoveListener<T1, T2>(Action<T1, T2> aListener)
        {
            Remove(aListener);
        }

        public void RemoveListener<T1, T2, T3>(Action<T1, T2, T3> aListener)
        {
            Remove(aListener);
        }

        public void RemoveListener<T1, T2, T3, T4>(Action<T1, T2, T3, T4> aListener)
        {
            Remove(aListener);
        }

        /// <summary>Calls every listener, in the order added, with the given arguments.</summary>
        public void Dispatch(params object[] aParams)
        {
            // A Dispatch(null) call passes a null array; it is treated as no arguments.
            if (aParams == null)
            {
                aParams = new object[0];
            }
            // The copy lets listeners add or remove listeners while the loop runs.
            foreach (Delegate listener in mListeners.ToArray())
            {
                Invoke(listener, aParams);
            }
        }

        private void Add(Delegate aListener)
        {
            // A null listener is ignored instead of stored.
            if (aListener != null)
            {
                mListeners.Add(aListener);
            }
        }

        /// <summary>Removes the last equal listener (same method and target), as delegate removal does.</summary>
        private void Remove(Delegate aListener)
        {
            if (aListener == null)
            {
                return;
            }
            // LastIndexOf compares delegates by equality, so a new delegate for the same method
            // and target finds the stored one.
            int index = mListeners.LastIndexOf(aListener);
            if (index >= 0)
            {
                mListeners.RemoveAt(index);
            }
        }

        private static void Invoke(Delegate aListener, object[] aParams)
        {
            // A parameterless Action runs directly and ignores every argument.
            Action noArg = aListener as Action;
            if (noArg != null)
            {
                noArg();
                return;
            }
            ParameterInfo[] parameters = aListener.GetType().GetMethod("Invoke").GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                // Missing positions become null, which Coerce turns into the parameter's default.
                // Arguments beyond the parameter count are never read.
                object value = i < aParams.Length ? aParams[i] : null;
                args[i] = Coerce(value, type);
            }
            try
            {
                aListener.DynamicInvoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The listener's own exception is rethrown with its original stack trace. It ends
                // the dispatch, and later listeners do not run.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static object Coerce(object aValue, Type aType)
        {
            if (aValue == null)
            {
                // For example, an int parameter with no argument gets 0.
                return aType.IsValueType ? Activator.CreateInstance(aType) : null;
            }
            if (aType.IsInstanceOfType(aValue))
            {
                return aValue;
            }
            // A Nullable parameter is coerced to its underlying type, so an int? parameter
            // receives a converted int.
            Type target = Nullable.GetUnderlyingType(aType) ?? aType;
            if (target.IsEnum)
            {
                // An integral value becomes that enum's value, for example 2 becomes the member
                // numbered 2.
                return Enum.ToObject(target, aValue);
            }
            if (aValue is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                // For example, an int 3 for a float parameter becomes 3f. A string that cannot be
                // parsed makes ChangeType throw.
                return Convert.ChangeType(aValue, target);
            }
            // The value passes unchanged when it cannot be converted, so DynamicInvoke then
            // rejects it with an ArgumentException.
            return aValue;
        }
    }
}
