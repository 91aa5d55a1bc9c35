using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Universe.IoC
{
    /// <summary>
    /// Contains configurable components
    /// </summary>
    public class ConfigurationContainer
    {
        public delegate T Func<T>();

        /// <summary>
        /// One factory per contract type; registering the same type again replaces the earlier
        /// factory.
        /// </summary>
        readonly IDictionary<Type, Delegate> repository = new Dictionary<Type, Delegate>();

        /// <summary>
        /// Provides method for registering method that produce instances of some component
        /// </summary>
        /// <typeparam name="TContract">Type of component</typeparam>
        /// <param name="function">Delegate that can produce instances of some type</param>
        public void Register<TContract>(Func<TContract> function)
        {
            repository[typeof(TContract)] = function;
        }

        /// <summary>
        /// Resolve an implementation of TContract type if available
        /// </summary>
        /// <typeparam name="T">Type of contract</typeparam>
        /// <returns>Instance of component or default value if component is not available</returns>
        public T Resolve<T>()
        {
            T result;
            // Returns default(T), null for reference types, when nothing is registered.
            ResolveImpl(out result);
            return result;
        }

        /// <summary>
        /// Resolve implementation or throws an exception. This feature is usefull for registering services instance of which should be requested unconditionally
        /// </summary>
        /// <typeparam name="T">Type of service</typeparam>
        /// <returns>Instance of service</returns>
        public T ResolveRequired<T>()
        {
            T result;
            if (!ResolveImpl(out result))
                throw new ConfigurationException("Implementation of '" + typeof(T) + "' is not provided");

            return result;
        }


        /// <summary>
        /// Per-thread resolution chain, so concurrent resolves on different threads never see each
        /// other's chain as a cycle.
        /// </summary>
        [ThreadStatic]
        private static Stack<Type> _stack;

        private bool ResolveImpl<TContract>(out TContract result)
        {
            if (_stack == null)
                _stack = new Stack<Type>();

            // A type already on the stack means its factory, directly or indirectly, asked for
            // itself again.
            if (_stack.Contains(typeof(TContract)))
            {
                // Message lists the repeated type, then the stack from newest to oldest, for
                // example A --> B --> A when A needs B and B needs A.
                var sb = new StringBuilder(typeof(TContract).ToString());
                foreach (var type in _stack)
                {
                    sb.Append(" --> ").Append(type.ToString());
                }
                throw new ConfigurationException(
                    "Circular reference detected by resolving '" +
                    typeof(TContract) +
                    "'. Stack is " + sb
                    );
            }

            try
            {
                // Pushed before the lookup so the pop in finally always matches, including the
                // not-registered path and a throwing factory.
                _stack.Push(typeof(TContract));

                Delegate factory;

                if (!repository.TryGetValue(typeof(TContract), out factory))
                {
                    result = default(TContract);
                    return false;
                }

                // Safe cast, since Register stores a factory only under its own type argument.
                var func = (Func<TContract>)factory;

                result = func();
                return true;
            }
            finally
            {
                _stack.Pop();
            }
        }

        [global::System.Serializable]
        public class ConfigurationException : Exception
        {
            public ConfigurationException() { }
            public ConfigurationException(string message) : base(message) { }
            public ConfigurationException(string message, Exception innerException) : base(message, innerException) { }
            protected ConfigurationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
        }
    }
}
