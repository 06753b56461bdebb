using AbCommons.Helper;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Talteto.Commons.Controls.NotificationPanels
{
    /// <summary>
    /// Interaction logic for ManualUpdateNotification.xaml
    /// </summary>
    public partial class ManualUpdateNotification : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// HyperlinkThingy exists only after InitializeComponent. Its NavigateUri sets both the
        /// target and, through the ElementName binding, the visible link text, so a null uri shows
        /// an empty link.
        /// </summary>
        public ManualUpdateNotification(Uri manualUpdateUri)
        {
            InitializeComponent();
            HyperlinkThingy.NavigateUri = manualUpdateUri;
        }

        /// <summary>
        /// Outside a navigation host a Hyperlink does not navigate by itself, so the click is
        /// handed to InternetHelper.OpenUrl. AbsoluteUri throws for a relative Uri.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            InternetHelper.OpenUrl(e.Uri.AbsoluteUri);
        }

        private Uri _manualUpdateUri;

        /// <summary>
        /// Raises ManualUpdateUri changes only. The XAML link reads HyperlinkThingy.NavigateUri,
        /// which this setter does not update.
        /// </summary>
        public Uri ManualUpdateUri
        {
            get
            {
                return _manualUpdateUri;
            }
            set
            {
                _manualUpdateUri = value;
                InvokePropertyChanged("ManualUpdateUri");
            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The local copy keeps the null check and the call on the same delegate.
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
        public static void InvokePropertyChangedStatic(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChangedStatic;
            if (handler != null) handler(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
