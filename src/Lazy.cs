/*
 * Caches one object per string key for the whole process. It creates the object under a lock with
 * the supplied factory on first request, and later requests return the cached object or throw if
 * it is not of the requested type.
 */
using System;
using System.Collections.Generic;

namespace Universe.IoC
{
    static class Lazy
    {
        static Dictionary<String, Object> _singletons = new Dictionary<string, object>();

        public static T Get<T>(string key, Func<T> ctor)
        {
            lock (_singletons)
            {
                object instance;

                if (!_singletons.TryGetValue(key, out instance))
                {
                    _singletons[key] = instance = ctor();
                }
                else
                {
                    if (!(instance is T))
                        throw new InvalidOperationException("The preloaded instance of " + key + " is not a " + typeof(T));
                }

                return (T)instance;
            }
        }
    }
}
