/*
 * Parses required and optional command-line options into a MainWindow, then registers a native
 * callback that reports used-storage percentages and shows the window only if registration
 * succeeds. Each native update is queued to the UI dispatcher before it reaches the window. On
 * exit the callback is unregistered before the delegate reference is released.
 */
using System.Runtime.InteropServices;

namespace Overlay;

public partial class App : System.Windows.Application
{
    private MainWindow? _mainWindow;
    /// <summary>
    /// Keeps the delegate passed to native code reachable, so the garbage collector cannot reclaim
    /// it while the library may still invoke it.
    /// </summary>
    private CbkOnUpdate? _callback;

    /// <summary>
    /// Must match the native callback signature exactly, since the library calls it through a
    /// function pointer.
    /// </summary>
    private delegate void CbkOnUpdate(float usedPercentage, ulong timestamp);

    [DllImport("usersave_size_notification_client.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool start_receiving_updates(CbkOnUpdate cbk);

    [DllImport("usersave_size_notification_client.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool stop_receiving_updates();

    private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
    {
        // --- CommandLine Parsing ---
        var sizeLimitOption = new System.CommandLine.Option<uint>("--size-limit")
        {
            Required = true
        };

        var thresholdPercentOption = new System.CommandLine.Option<float>("--threshold-percent")
        {
            Required = true
        };

        var currentUsagePercentOption = new System.CommandLine.Option<float>("--current-usage-percent")
        {
            Required = true
        };

        var timeoutOption = new System.CommandLine.Option<uint>("--timeout")
        {
            Required = true
        };

        var languageCodeOption = new System.CommandLine.Option<string>("--language-code")
        {
            Required = true
        };
        
        // Optional, so its value is null when the option is absent.
        var upcomingSizeLimitOption = new System.CommandLine.Option<uint?>("--upcoming-size-limit");
        
        var upcomingEffectiveInDaysOption = new System.CommandLine.Option<uint?>("--upcoming-effective-in-days");
        
        // A flag that reads false when absent.
        var nonInteractiveOption = new System.CommandLine.Option<bool>("--non-interactive");

        var rootCommand = new System.CommandLine.RootCommand("")
        {
            sizeLimitOption,
            thresholdPercentOption,
            currentUsagePercentOption,
            timeoutOption,
            languageCodeOption,
            nonInteractiveOption,
            upcomingSizeLimitOption,
            upcomingEffectiveInDaysOption
        };

        var parseResult = rootCommand.Parse(e.Args);
        // Any parse error, including a missing required option, exits with code 1 before a window
        // exists or native registration happens.
        if (parseResult.Errors.Count > 0)
        {
            Shutdown(1);
            return;
        }

        uint sizeLimit = parseResult.GetValue(sizeLimitOption);
        float thresholdPercent = parseResult.GetValue(thresholdPercentOption);
        float currentUsagePercent = parseResult.GetValue(currentUsagePercentOption);
        uint timeout = parseResult.GetValue(timeoutOption);
        // The null-forgiving operator relies on the option being required, which the error check
        // above enforces.
        var languageCode = parseResult.GetValue(languageCodeOption)!;
        var nonInteractive = parseResult.GetValue(nonInteractiveOption);
        var upcomingSizeLimit = parseResult.GetValue(upcomingSizeLimitOption);
        var upcomingEffectiveInDays = parseResult.GetValue(upcomingEffectiveInDaysOption);

        // --- Window Initialization ---
        _mainWindow = new MainWindow(sizeLimit, currentUsagePercent, thresholdPercent, timeout, languageCode, nonInteractive, upcomingSizeLimit, upcomingEffectiveInDays);
        // Setting the application's MainWindow lets the dispatched update find the window through
        // Current.MainWindow.
        MainWindow = _mainWindow;

        // --- Native Callback ---
        _callback = UpdateCallback;

        // If the native side refuses the callback, the window is closed without ever being shown.
        if (!start_receiving_updates(_callback))
        {
            _mainWindow.Close();
            return;
        }

        _mainWindow.Show();
    }

    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        // Unregistering first ensures native code stops calling before the delegate can become
        // collectable.
        stop_receiving_updates();
        _callback = null;
        base.OnExit(e);
    }

    private void UpdateCallback(float usedPercentage, ulong timestamp)
    {
        // BeginInvoke queues the work asynchronously, so the native caller never waits on UI
        // updates.
        Current.Dispatcher.BeginInvoke(() =>
        {
            // Updates are dropped if no MainWindow is currently set.
            if (Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.UpdateCallback(usedPercentage);
            }
        });
    }
}
