/*
 * An observable collection of Notification, so bound views follow adds and removes.
 */
using System.Collections.ObjectModel;

namespace Talteto.Commons.Controls.FloatingNotification.Model
{
    public class NotificationList : ObservableCollection<Notification> { }
}
