using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace StuntmanLauncher;

/// <summary>
/// Last-resort safety net: exceptions that escape from event handlers or
/// background work would otherwise close the window with no explanation.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        DispatcherUnhandledException += OnDispatcherError;
        // ExceptionObject need not be an Exception, so Report can receive null and shows an empty
        // message.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            Report(args.ExceptionObject as Exception);
        // Raised on the finalizer thread: the box and the exit it announces run on the UI thread.
        TaskScheduler.UnobservedTaskException += (_, args) =>
            Dispatcher.BeginInvoke(() => { Report(args.Exception); Shutdown(1); });

        base.OnStartup(e);
    }

    private void OnDispatcherError(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Report(e.Exception);
        // Marking the error handled keeps WPF from closing on its own, and Shutdown(1) then exits
        // with a non-zero code.
        e.Handled = true;
        Shutdown(1);
    }

    private static void Report(Exception? ex)
    {
        string text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {Environment.OSVersion}\n{ex}\n\n";
        string log = Path.Combine(Path.GetTempPath(), "StuntmanLauncher-crash.log");
        // A failed log write is ignored so the message box still appears.
        try { File.AppendAllText(log, text); } catch { }

        MessageBox.Show(
            "The launcher hit an error and has to close.\n\n" + ex?.Message +
            "\n\nDetails were saved to:\n" + log,
            "Stuntman: Ignition", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
