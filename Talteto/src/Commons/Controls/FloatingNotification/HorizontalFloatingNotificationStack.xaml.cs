/*
 * Keeps at most two notifications shown and buffers the rest in arrival order, moving the oldest
 * buffered notice into view whenever a shown one is removed. A notice's remove request is raised
 * from its timer thread and is queued onto the dispatcher before RemoveNotification changes either
 * collection. The control sets its own Visibility as the shown list fills and empties.
 */
using Talteto.Commons.Controls.FloatingNotification.Model;
using Talteto.Commons.Controls.NotificationPanels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Talteto.Commons.Controls.FloatingNotification {
    /// <summary>
    /// Interaction logic for HorizontalFloatingNotificationStack.xaml
    /// </summary>
    public partial class HorizontalFloatingNotificationStack : UserControl {
        private readonly NotificationList _notifications = new NotificationList();
        private readonly NotificationList buffer = new NotificationList();
        public NotificationList Notifications { get { return _notifications; } }
        /// <summary>
        /// Example: with two shown, a third is buffered; when one of the two is removed, the third
        /// gets Showing and takes the free slot.
        /// </summary>
        private const Byte MAX_NOTIFICATIONS = 2;
        private Int32 count = 0;

        public HorizontalFloatingNotificationStack() {
            this.InitializeComponent();
            this.NotificationsControl.DataContext = this.Notifications;

        }

        /// <summary>
        /// The catch absorbs the throw from First when no shown or buffered notice has this id.

        /// </summary>
        public void MakeNotPermanent(Guid id) {
            try {
                this.Notifications.Concat(this.buffer).First(p => p.UniqueId == id).MakeNotPermanent();
            } catch {
            }
        }

        public void AddNotification(Model.Notification notification) {
            // Ids count up from zero for each control instance and are what
            // NotificationWindowSizeChanged looks up through the Grid's Tag.
            notification.Id = this.count++;
            notification.OnRemoveRequest += OnRemoveRequest;
            // The new notice counts toward the limit, so it is shown only while fewer than two are
            // already visible.
            if (this.Notifications.Count + 1 > MAX_NOTIFICATIONS)
                this.buffer.Add(notification);
            else {
                notification.Showing();
                this.Notifications.Add(notification);
            }
            if (this.Notifications.Count >= 1)
                this.Visibility = Visibility.Visible;
        }

        private void OnRemoveRequest(Model.Notification obj) {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => RemoveNotification(obj)));
        }

        public void RemoveNotification(Model.Notification notification) {
            if (this.Notifications.Contains(notification))
                this.Notifications.Remove(notification);
            if (this.buffer.Count > 0 && this.Notifications.Count < MAX_NOTIFICATIONS) {

                this.buffer[0].Showing();
                this.Notifications.Add(this.buffer[0]);
                this.buffer.RemoveAt(0);
            }
            if (this.Notifications.Count < 1) this.Visibility = Visibility.Hidden;

        }

        void NotificationWindowSizeChanged(Object sender, SizeChangedEventArgs e) {
            // Here a zero width, not height, marks a row as finished, and the notice whose Id
            // matches the Tag is removed.
            if (e.NewSize.Width == 0) {
                Grid element = sender as Grid;
                RemoveNotification(this.Notifications.First(n => n.Id == Int32.Parse(element.Tag.ToString())));
            }
        }

        public void UpdateNotificationProgress(Guid id, Int64 maximum, Int64 value) {
            // Only shown notices are searched, not the buffer; a missing id or content that is not
            // a ConverterProgressNotification ends in the empty catch.
            try {
                ConverterProgressNotification control =
                    this.Notifications.First(p => p.UniqueId == id).Content as ConverterProgressNotification;
                control.Progress(value);
                control.Maximum(maximum);
            } catch {
            }
        }
    }
}
