/*
 * Shows a custom toast through the DevExpress notification service. SetCustomNotification fills in
 * the colour, brush, size and image flag, and ShowCustom copies those values plus the text into a
 * CustomToastViewModel. The resulting notification is shown asynchronously, and its result is
 * handled back on the calling synchronization context. Values are read at the moment ShowCustom
 * runs, so the setup has to come first.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace AutotuningModule.ViewModel
{
    public class NotificationsViewModel
    {
        public virtual System.Windows.Media.Color CustomNotificationBackground { get; set; }
        public virtual SolidColorBrush CustomNotificationBackgroundBrush { get; set; }
        public virtual double CustomNotificationHeight { get; set; }
        public virtual string CustomNotificationText { get; set; }
        public virtual double CustomNotificationWidth { get; set; }
        public TimeSpan CustomNotificationDuration { get; set; }
        public virtual bool ShowImage { get; set; }
        /// <summary>
        /// Only the POCO subclass that ViewModelSource generates overrides this virtual service
        /// property to return a service; on an instance built with new, the getter yields null.
        /// </summary>
        public virtual INotificationService NotificationService { get { return null; } }

        public NotificationsViewModel()
        {
            // Six seconds, given as hours, minutes and seconds.
            this.CustomNotificationDuration = new TimeSpan(0, 0, 6);

        }

        public void SetCustomNotification()
        {
            CustomNotificationBackground = Color.FromRgb(0xF7, 0x94, 0x1E);
            // The brush is built from the colour just set, so it has to follow that assignment.
            CustomNotificationBackgroundBrush = new SolidColorBrush(CustomNotificationBackground);
            CustomNotificationHeight = 100;
            CustomNotificationWidth = 380;
            ShowImage = true;
        }
        void Show(INotification notification)
        {
            // FromCurrentSynchronizationContext captures the caller's context, so the continuation
            // runs there, usually the UI thread; calling it from a thread without a context throws
            // InvalidOperationException.
            notification.ShowAsync().ContinueWith(OnNotificationShown, TaskScheduler.FromCurrentSynchronizationContext());
        }
        public void ShowCustom()
        {
            // ViewModelSource.Create builds the generated POCO subtype from the initializer, so
            // the toast takes the values these properties hold right now.
            CustomToastViewModel toastViewModel = ViewModelSource.Create<CustomToastViewModel>(() =>
  new CustomToastViewModel
  {
      Width = CustomNotificationWidth,
      Height = CustomNotificationHeight,
      Text = CustomNotificationText,
      Background = CustomNotificationBackgroundBrush
  });
            INotification notification = NotificationService.CreateCustomNotification(toastViewModel);
            Show(notification);
        }

        void OnNotificationShown(Task<NotificationResult> task)
        {
            // Reading Result on a faulted show rethrows as AggregateException, which is caught so
            // the continuation ends without error.
            try
            {
                switch (task.Result)
                {
                    case NotificationResult.None:
                        break;
                    case NotificationResult.Yes:
                        break;
                    case NotificationResult.No:
                        break;
                    case NotificationResult.OK:
                        break;
                    case NotificationResult.Cancel:
                        break;
                    default:
                        break;
                }
            }
            catch (AggregateException)
            {
            }
        }

    }

    /// <summary>
    /// Marks the toast model for DevExpress POCO generation, so its virtual properties become
    /// bindable when it is created through ViewModelSource.
    /// </summary>
    [POCOViewModel]
    public class CustomToastViewModel
    {
        public virtual string Text { get; set; }
        public virtual double Height { get; set; }
        public virtual double Width { get; set; }
        public virtual SolidColorBrush Background { get; set; }
    }
}
