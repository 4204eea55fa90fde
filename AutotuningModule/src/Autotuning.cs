/*
 * A WPF user control that forwards host calls (start, stop, close checks, culture, dispatcher,
 * notification) to the AutotuningViewModel found in its DataContext. Each forwarder uses a null
 * check, so with no view model set the calls do nothing and the queries return defaults: IsRunning
 * gives false and CanClose gives true. When loaded, the control hands its DPI scale to the view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace AutotuningModule
{
    public partial class Autotuning : UserControl
    {
        /// <summary>
        /// Built from a fixed string with dots replaced by underscores, giving
        /// "Components_18_1_Demo_Center_18_1".
        /// </summary>
        public static string ApplicationID { get { return string.Format("Components_{0}_Demo_Center_{0}", "18.1".Replace(".", "_")); } }

        public bool EngineAuto { get; set; }
        /// <summary>
        /// The as-cast yields null rather than throwing when DataContext holds some other type.
        /// </summary>
        public AutotuningViewModel ViewModel { get { return DataContext as AutotuningViewModel; } }
        public bool IsRunning { get { return ViewModel?.IsRunning ?? false; } }

        public Autotuning()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded is used because the DPI is read from the visual tree, where the control sits
            // only after loading.
            ViewModel?.SetDpiScale(VisualTreeHelper.GetDpi(this));
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) { }

        public bool CanClose(System.Windows.Forms.CloseReason closeReason) { return ViewModel?.CanClose(closeReason) ?? true; }
        public void SetCultureInfo(string culture) { ViewModel?.SetCultureInfo(culture); }
        public void SetDispatcher(Dispatcher dispatcher) { if (ViewModel != null) ViewModel.Dispatcher = dispatcher; }
        public void SetNotification() { ViewModel?.SetNotification(); }
        public void Start() { ViewModel?.Start(); }
        public void Stop() { ViewModel?.Stop(); }
    }
}
