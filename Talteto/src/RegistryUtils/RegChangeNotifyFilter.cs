/*
 * Flags choosing which registry changes to watch, and they can be combined bitwise.
 */
using System;

namespace RegistryUtils
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
}
