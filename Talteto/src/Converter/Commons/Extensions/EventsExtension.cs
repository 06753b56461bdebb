/*
 * Removes every subscriber of an event on an object by finding the event's backing field through
 * reflection and setting that field to null.
 */
using System;
using System.Reflection;

namespace Talteto.Converter.Commons.Extensions
{
    public static class EventsExtension 
    { 
        /// <summary> 
        /// Unsubscribes all subscribers of the specified event. 
        /// </summary> 
        public static void ClearEventInvocations(this object obj, string eventName) 
        { 
            // A null object or an unknown event name is ignored instead of raising an exception.
            if (obj == null)
            {
                return;
            }
 
            FieldInfo fi = GetEventField(obj.GetType(), eventName); 
            if (fi == null)
            {
                return;
            }
 
            fi.SetValue(obj, null); 
        } 
 
        private static FieldInfo GetEventField(this Type type, string eventName) 
        { 
            FieldInfo field = null; 
            // Walks up the type hierarchy because GetField on a derived type does not return
            // private fields declared in base classes.
            while (type != null) 
            { 
                field = type.GetField(eventName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic);
                // Accepted only when the field holds a delegate, so a same-named field of another
                // type is skipped.
                if (field != null && (field.FieldType == typeof(MulticastDelegate) || field.FieldType.IsSubclassOf(typeof(MulticastDelegate)))) 
                {
                    break;
                }

                // look for field name "EVENT_"+eventName.ToUpper() whose type is EventHandlerList 

                field = type.GetField("EVENT_" + eventName.ToUpper(), BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    break;
                }
 
                type = type.BaseType; 
            } 
            return field; 
        } 
    }
}
