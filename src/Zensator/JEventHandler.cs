/*
 * Maps each event name to one combined delegate: registering adds an action to it, unregistering
 * drops all of that name's actions together, and executing runs them in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace Zensator
{
    /// <summary>
    /// Named events: every action registered under a name runs when it is executed.
    /// </summary>
    public static class JEventHandler
    {
        private static readonly Dictionary<string, Action> _events = new Dictionary<string, Action>();

        public static void RegisterEvent(string name, Action action)
        {
            _events.TryGetValue(name, out var actions);
            // A missing name leaves actions null, and null plus an action is just that action, so
            // the first registration needs no special case.
            _events[name] = actions + action;
        }

        public static void UnregisterEvent(string name)
        {
            _events.Remove(name);
        }

        public static void ExecuteEvent(string name)
        {
            if (_events.TryGetValue(name, out var actions))
            {
                actions?.Invoke();
            }
        }
    }
}
