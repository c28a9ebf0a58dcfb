/*
 * Starts the WPF application: Main builds App, sets StartupUri so WPF opens the MainWindow XAML,
 * then runs the message loop.
 */
namespace MPDisplay__WPF {
    using System;
    using System.ServiceModel;
    using System.Security.Permissions;
    using System.Windows.Threading;
    
    public class App : System.Windows.Application {
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("Skin/Controls/MainWindow.xaml", System.UriKind.Relative);
        }
        [System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
