using System;
using System.Reflection;
using System.Windows;

namespace Talteto.Converter.Commons.Extensions
{
    /// <summary>
    /// Extension methods for retrieving current events and delegates.
    /// </summary>
    public static  class EventsExtension
    {
        /// <summary>
        /// Detach all event handlers from an WPF UI-Element / control
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="eventName"></param>
        public static void ClearEventInvocations(this object obj, string eventName)
        {
            // Sets the event's backing delegate field to null, removing every handler. Does
            // nothing when obj is null or no field is found.
            if (obj == null) return;
            FieldInfo fi = obj.GetType().GetEventField(eventName);
            if (fi == null) return;

            fi.SetValue(obj, null);
        }

        /// <summary>
        /// Get current events of a UI-Element / control
        /// </summary>
        /// <param name="type"></param>
        /// <param name="eventName"></param>
        /// <returns></returns>
        static FieldInfo GetEventField(this Type type, string eventName)
        {
            // Walks up the base types. It looks first for a delegate field with the event's name,
            // then for a field named "EVENT_" plus the upper-case name, and returns null if
            // neither exists.
            FieldInfo field= null;
            while (type != null)
            {
                field = type.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null && (field.FieldType == typeof(MulticastDelegate) || field.FieldType.IsSubclassOf(typeof(MulticastDelegate))))
                    break;

                field = type.GetField("EVENT_" + eventName.ToUpper(), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    break;

                type = type.BaseType;
            }
            return field;
        }
    }
}
