using System;
using System.Collections.Generic;

namespace Talteto.Gui.Patterns
{
    /// <summary>
    /// Process-wide registry of callbacks keyed by token. Registered delegates keep their targets
    /// alive until they are unregistered.
    /// </summary>
    public static class Mediator
    {
        /// <summary>
        /// Dictionary where keys represent a token and each value contains a list of callbacks
        /// (methods) with an object as argument (type)
        /// </summary>
        private static readonly IDictionary<string, List<Action<object>>>
            PlDict = new Dictionary<string, List<Action<object>>>();

        /// <summary>
        /// Registers a method in the Mediator.
        /// </summary>
        /// <param name="token">A token representing the method to recieve.</param>
        /// <param name="callback">A Method (in Viewmodels) that can recieve arguments of type "object"</param>
        public static void Register(string token, Action<object> callback)
        {
            if (!PlDict.ContainsKey(token))
            {
                var list = new List<Action<object>> { callback };

                PlDict.Add(token, list);
            }
            else
            {
                // Duplicates are judged by declaring type and method name only, not by target
                // instance. A second instance registering the same method is ignored, and
                // same-named overloads count as one.
                var found = false;

                foreach (var item in PlDict[token])
                    if (item.Method.DeclaringType.FullName + "." + item.Method.Name ==
                        callback.Method.DeclaringType.FullName + "." + callback.Method.Name)
                        found = true;

                if (!found)
                    PlDict[token].Add(callback);
            }
        }

        /// <summary>
        /// Forgets about a specific callback, and returns it to non-existance.
        /// </summary>
        /// <param name="token">Token representing the method</param>
        /// <param name="callback">Callback to the method that the token represents.</param>
        public static void Unregister(string token, Action<object> callback)
        {
            // An unknown token or callback is a no-op. An emptied list stays in the dictionary.
            if (PlDict.ContainsKey(token))
                PlDict[token].Remove(callback);
        }

        /// <summary>
        /// Notify each colleague registered to a specific token.
        /// </summary>
        /// <param name="token">Token to be notified about.</param>
        public static void NotifyColleagues(string token)
        {
            // Callbacks receive null as their argument.
            NotifyColleagues(token, null);
        }

        /// <summary>
        /// Notify each colleague registered to a specific token, utilizing an argument of type object
        /// </summary>
        /// <param name="token">Token to be notified about.</param>
        /// <param name="args">Argument of any type.</param>
        public static void NotifyColleagues(string token, object args)
        {
            if (!PlDict.ContainsKey(token)) return;
            
            // Runs synchronously in registration order. An exception stops the remaining
            // callbacks, and registering or unregistering on this token from inside a callback
            // makes the enumeration throw.
            foreach (var item in PlDict[token])
                item(args);
        }
    }
}
