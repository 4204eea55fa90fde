// Stand-in for DevExpress.Mvvm.UI (not the vendor's library): the XAML behaviour collection and
// the notification service that AutotuningModule's Autotuning.xaml declares, written from
// their callers. The service shows each notification as a small topmost window.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Mvvm;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI.Interactivity")]

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>
    /// Base of the objects listed in Interaction.Behaviors.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
    }

    public class BehaviorCollection : FreezableCollection<Behavior>
    {
    }

    public static class Interaction
    {
        // Registered under another name, so that XAML fills the collection through GetBehaviors.
        static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The element's behaviours, created on first read.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject d)
        {
            var behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                d.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    using DevExpress.Mvvm.UI.Interactivity;

    public enum NotificationScreen
    {
    }

    public enum NotificationPosition
    {
    }

    public enum PredefinedSound
    {
    }

    /// <summary>
    /// Shows custom notifications at the bottom right of the primary screen's work area. The
    /// notification window binds to the view model's Text, Background, Width and Height; a click
    /// ends it as Activated, else it ends after six seconds as TimedOut.
    /// </summary>
    public class NotificationService : Behavior, INotificationService
    {
        static readonly TimeSpan Duration = TimeSpan.FromSeconds(6);

        public INotification CreateCustomNotification(object viewModel)
        {
            return new CustomNotification(viewModel);
        }

        class CustomNotification : INotification
        {
            readonly object _viewModel;

            public CustomNotification(object viewModel)
            {
                _viewModel = viewModel;
            }

            public Task<NotificationResult> ShowAsync()
            {
                var result = new TaskCompletionSource<NotificationResult>();
                var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12), Foreground = Brushes.White, FontSize = 14 };
                text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
                var border = new Border { Child = text, Background = Brushes.DimGray };
                border.SetBinding(Border.BackgroundProperty, new Binding("Background"));
                var window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    DataContext = _viewModel,
                    Content = border
                };
                window.SetBinding(FrameworkElement.WidthProperty, new Binding("Width"));
                window.SetBinding(FrameworkElement.HeightProperty, new Binding("Height"));
                var timer = new DispatcherTimer { Interval = Duration };
                Action<NotificationResult> finish = r =>
                {
                    timer.Stop();
                    window.Close();
                    result.TrySetResult(r);
                };
                timer.Tick += (s, e) => finish(NotificationResult.TimedOut);
                border.MouseLeftButtonUp += (s, e) => finish(NotificationResult.Activated);
                window.Loaded += (s, e) =>
                {
                    Rect area = SystemParameters.WorkArea;
                    window.Left = area.Right - window.ActualWidth - 8;
                    window.Top = area.Bottom - window.ActualHeight - 8;
                };
                window.Show();
                timer.Start();
                return result.Task;
            }
        }
    }
}
