/*
 * Keeps at most four notifications shown and queues the rest in arrival order, moving the oldest
 * queued one in whenever a shown one leaves. AddNotification gives each notice an Id and
 * subscribes to its remove request. It then either starts the notice's countdown or queues it.
 * That request arrives from a timer thread and is sent through the dispatcher to
 * RemoveNotification. The control hides itself when nothing is shown and becomes visible again on
 * the next add.
 */
using Talteto.Commons.Controls.FloatingNotification.Model;
using Talteto.Commons.Controls.NotificationPanels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Talteto.Commons.Controls.FloatingNotification
{
    /// <summary>
    /// Interaction logic for FloatingNotificationStack.xaml
    /// </summary>
    public partial class FloatingNotificationStack : UserControl
    {
        /// <summary>
        /// Notices waiting for a free slot; their countdown is not started until they are moved
        /// into Notifications.
        /// </summary>
        private readonly NotificationList buffer = new NotificationList();
        public NotificationList Notifications { get { return _notifications; } }
        private readonly NotificationList _notifications = new NotificationList();
        private const Byte MAX_NOTIFICATIONS = 4;
        /// <summary>
        /// Counter behind each notice's Id, which NotificationWindowSizeChanged matches against the
        /// number parsed from a row Grid's Tag.
        /// </summary>
        private Int32 count = 0;

        public FloatingNotificationStack() {
            this.InitializeComponent();
            this.NotificationsControl.DataContext = this.Notifications;
        }

        public void MakeNotPermanent(Guid id) {
            try {
                this.Notifications.Concat(this.buffer).First(p => p.UniqueId == id).MakeNotPermanent();
            } catch {
            }
        }

        public void AddNotification(Model.Notification notification) {
            notification.Id = this.count++;
            notification.OnRemoveRequest += OnRemoveRequest;
            // Example: with four already shown, a fifth notice goes to buffer and its timer stays
            // idle until a removal frees a slot.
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
            // The request comes from a timer callback off the UI thread, so the removal is queued
            // on the dispatcher; with no current Application it is dropped.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => RemoveNotification(obj)));
        }

        public void RemoveNotification(Model.Notification notification) {
            if (this.Notifications.Contains(notification))
                this.Notifications.Remove(notification);
            // A removal moves in at most one buffered notice, and its countdown starts only here.
            if (this.buffer.Count > 0 && this.Notifications.Count < MAX_NOTIFICATIONS) {

                this.buffer[0].Showing();
                this.Notifications.Add(this.buffer[0]);
                this.buffer.RemoveAt(0);
            }
            if (this.Notifications.Count < 1) this.Visibility = Visibility.Hidden;

        }

        void NotificationWindowSizeChanged(Object sender, SizeChangedEventArgs e) {
            // A row that has shrunk to zero height is treated as finished and removed by the Id in
            // its Tag.
            if (e.NewSize.Height == 0) {
                Grid element = sender as Grid;
                RemoveNotification(this.Notifications.First(n => n.Id == Int32.Parse(element.Tag.ToString())));
            }
        }

        public void UpdateNotificationProgress(Guid id, Int64 maximum, Int64 value) {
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
