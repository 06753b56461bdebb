using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Talteto.Commons.Controls.NotificationPanels
{
    /// <summary>
    /// Interaction logic for ConverterProgressNotification.xaml
    /// </summary>
    public partial class ConverterProgressNotification : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// DataContext is the control itself, so the XAML bindings resolve against NotificationText
        /// and SelectedView on this instance.
        /// </summary>
        public ConverterProgressNotification(string notificationText)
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
            set
            {
                _notificationText = value;
                InvokePropertyChanged("NotificationText");
            }
        }

        /// <summary>
        /// Must equal one of the DataTrigger values in the XAML: PreparingTextBlock,
        /// ConversionProgress or FinishedTextBlock. Any other string collapses all three switchable
        /// elements.
        /// </summary>
        private string _selectedView;

        public string SelectedView
        {
            get
            {
                return _selectedView;
            }
            set
            {
                _selectedView = value;
                InvokePropertyChanged("SelectedView");
            }
        }

        private readonly double EPSILON = 0.0001;

        /// <summary>
        /// WPF coerces Value into the Minimum..Maximum range, so a value past the maximum reads as
        /// finished. For example, with maximum 200, value 250 becomes 200 and the finished text
        /// shows.
        /// </summary>
        public void Progress(long value)
        {
            ConversionProgress.Value = value;
            // Doubles are compared with a tolerance. A zero maximum never counts as finished, so
            // value 0 of maximum 0 keeps the progress bar visible.
            if (Math.Abs(ConversionProgress.Value - ConversionProgress.Maximum) < EPSILON && Math.Abs(ConversionProgress.Maximum) > EPSILON)
            {
                SelectedView = "FinishedTextBlock";
            }
            else
            {
                SelectedView = "ConversionProgress";
            }
        }

        /// <summary>
        /// Only the bar's range changes here; the selected view is re-evaluated on the next
        /// Progress call.
        /// </summary>
        public void Maximum(long maximum)
        {
            ConversionProgress.Maximum = maximum;
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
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

        /// <summary>
        /// Raised with a null sender, so handlers cannot tell which instance it concerns.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChangedStatic;
        public static void InvokePropertyChangedStatic(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChangedStatic;
            if (handler != null) handler(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Runs on each Loaded, so it overrides any view chosen by a Progress call made before the
        /// control loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SelectedView = "PreparingTextBlock";
        }
    }
}
