using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(SpindleBA.SpindleBA))]

namespace SpindleBA
{
    /// <summary>
    /// The managed BA for SpindleBA.
    /// </summary>
    public class SpindleBA : BootstrapperApplication
    {
        /// <summary>
        /// Gets the dispatcher for the BA.
        /// </summary>
        /// <value>Dispatcher for the BA.</value>
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        /// <summary>
        /// Gets the main window for the UX.
        /// </summary>
        /// <value>Main window for the UX.</value>
        public static MainView View { get; private set; }

        /// <summary>
        /// Entry point that is called when the bootstrapper application is ready to run.
        /// </summary>
        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching SpindleBA UX");

            // Captured before any window exists so the Closed handler can shut down this same
            // thread's dispatcher.
            SpindleBA.BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            MainViewModel model = new MainViewModel(this);
            model.Bootstrapper.Engine.Detect();

            // create and show the UI when running with passive or full display
            if (model.Command.Display == Display.Passive || Display.Full == model.Command.Display)
            {
                View = new MainView(model);
                // Closing the window ends the dispatcher loop, which lets Run go on to report the
                // result.
                View.Closed += (sender, e) => SpindleBA.BootstrapperDispatcher.InvokeShutdown();
                View.Show();
            }

            // Blocks this thread until the dispatcher is shut down.
            Dispatcher.Run();
            // Quit must come after the loop so that model.Result holds the final outcome.
            Engine.Quit(model.Result);
        }
    }
}
