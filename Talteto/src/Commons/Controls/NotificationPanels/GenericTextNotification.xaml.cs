using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

namespace Talteto.Commons.Controls.NotificationPanels
{
    /// <summary>
    /// Interaction logic for GenericTextNotification.xaml
    /// </summary>
    public partial class GenericTextNotification : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// DataContext is the control itself, so the XAML TextBlock binding reads NotificationText
        /// from this instance. A null text shows an empty block.
        /// </summary>
        public GenericTextNotification(string notificationText)
        {
            this.InitializeComponent();
            this.DataContext = this;
            NotificationText = notificationText;
        }

        private string _notificationText;

        public string NotificationText
        {
            get
            {
                return _notificationText;
            }
            // Raises a change on every set, even when the new value equals the old one.
            set
            {
                _notificationText = value;
                InvokePropertyChanged("NotificationText");
            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler to a local keeps the null check and the call on the same delegate if
        /// a subscriber leaves in between.
        /// </summary>
        public void InvokePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region Debugging Aides

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
                else
                    Debug.Fail(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown, or if a Debug.Fail() is used
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion // Debugging Aides

        #region Static properties

        public static event PropertyChangedEventHandler PropertyChangedStatic;
        /// <summary>
        /// Static counterpart for listeners not tied to one instance. The sender is always null, so
        /// handlers must not rely on it.
        /// </summary>
        public static void InvokePropertyChangedStatic(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChangedStatic;
            if (handler != null) handler(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
