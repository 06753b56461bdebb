using System;

namespace Audion
{
    /// <summary>
    /// Holds information about event when source's event occures.
    /// </summary>
    public class SourceEventArgs : EventArgs
    {
        /// <summary>
        /// Event source has occurred.
        /// </summary>
        public SourceEventType Event { get; set; }
    }

    /// <summary>
    /// Holds information about property when current source property has changed.
    /// </summary>
    public class SourcePropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Changed source property.
        /// </summary>
        public SourceProperty Property { get; set; }

        /// <summary>
        /// Current property value.
        /// </summary>
        public object Value { get; set; }
    }
}
