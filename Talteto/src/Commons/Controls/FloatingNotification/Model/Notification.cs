/*
 * Holds the bindable state of one floating notice and drives its timed exit with two one-shot
 * timers. Showing arms the first timer for 4000 ms unless the notice is permanent. When it fires,
 * IsHidden turns true and the second timer is armed for 2000 ms, after which OnRemoveRequest hands
 * the notice back to its owning stack. MakeNotPermanent clears the permanent flag and starts the
 * same countdown, so a permanent notice stays until that call.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace Talteto.Commons.Controls.FloatingNotification.Model
{
    public class Notification: INotifyPropertyChanged
    {
        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Both timers start disarmed and fire on thread-pool threads, so the IsHidden change and
        /// the remove request they cause do not come from the UI thread.
        /// </summary>
        Timer _timer;
        Timer _removeTimer;

        private System.Object _content;
        public System.Object Content
        {
            get { return _content; }
            set
            {
                if (_content == value)
                    return;

                _content = value;
                OnPropertyChanged("Content");
            }
        }

        private Boolean _isHidden;
        public Boolean IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                _isHidden = value;
                OnPropertyChanged("IsHidden");
            }
        }

        private Boolean _isLoaded;
        public Boolean IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                OnPropertyChanged("IsLoaded");
            }
        }

        private Boolean _isPermanent;
        public Boolean IsPermanent {
            get { return _isPermanent; }
            set {
                _isPermanent = value;
                OnPropertyChanged("IsPermanent");
            }
        }

        private Int32 id;
        public Int32 Id
        {
            get { return this.id; }
            set
            {
                if (this.id == value)
                    return;
                this.id = value;
                this.OnPropertyChanged("Id");
            }
        }

        private String imageUrl;
        public String ImageUrl
        {
            get { return this.imageUrl; }
            set
            {
                if (this.imageUrl == value)
                    return;
                this.imageUrl = value;
                this.OnPropertyChanged("ImageUrl");
            }
        }

        internal void Showing() {
            // A period of -1 makes the timer fire once; calling Showing again restarts the 4000 ms
            // wait.
            if (!this.IsPermanent) this._timer.Change(4000, -1);
        }

        internal void MakeNotPermanent() {
            if (this.IsPermanent) {
                this.IsPermanent = false;
                this._timer.Change(4000, -1);
            }
        }

        private String title;
        public String Title
        {
            get { return this.title; }
            set
            {
                if (this.title == value)
                    return;
                this.title = value;
                this.OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// The empty delegate lets RemoveTimer raise the event without a null check.
        /// </summary>
        public event Action<Notification> OnRemoveRequest = delegate {};
        private Visibility _closeButtonVisibility;
        public Visibility CloseButtonVisibility
        {
            get { return _closeButtonVisibility; }
            set
            {
                _closeButtonVisibility = value;
                this.OnPropertyChanged("CloseButtonVisibility");
            }
        }

        public Notification(Guid id)
        {
            this.UniqueId = id;
            _timer = new Timer(TimedOut, null, Timeout.Infinite, Timeout.Infinite);
            _removeTimer = new Timer(RemoveTimer, null, Timeout.Infinite, Timeout.Infinite);
            // IsPermanent starts false, so it must be set before Showing for the countdown to be
            // skipped.
            this.CloseButtonVisibility = Visibility.Visible;
            this.IsHidden = false;
            this.IsLoaded = false;
        }

        private void RemoveTimer(Object state)
        {
            this.OnRemoveRequest(this);
        }

        private void TimedOut(Object state)
        {
            this.IsHidden = true;
            // Example: shown at t=0, hidden at about 4 s, removal requested at about 6 s.
            _removeTimer.Change(2000, -1);
        }

        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
