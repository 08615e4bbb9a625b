using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Overlay;

/// <summary>
/// Shows how much of the save-data size limit is used and closes itself after the timeout.
/// </summary>
public partial class MainWindow : Window
{
    private readonly uint _sizeLimit;
    private readonly float _thresholdPercent;
    /// <summary>
    /// The culture of the language code, in which every number is formatted.
    /// </summary>
    private readonly CultureInfo _culture;

    public MainWindow(uint sizeLimit, float currentUsagePercent, float thresholdPercent, uint timeout, string languageCode, bool nonInteractive, uint? upcomingSizeLimit, uint? upcomingEffectiveInDays)
    {
        InitializeComponent();
        _sizeLimit = sizeLimit;
        _thresholdPercent = thresholdPercent;
        _culture = CultureInfo.GetCultureInfo(languageCode);
        Language = XmlLanguage.GetLanguage(_culture.IetfLanguageTag);

        if (upcomingSizeLimit is uint upcomingLimit && upcomingEffectiveInDays is uint days)
        {
            UpcomingText.Text = string.Format(_culture, "The limit changes to {0:N0} MB in {1:N0} days.", upcomingLimit, days);
            UpcomingText.Visibility = Visibility.Visible;
        }

        if (nonInteractive)
        {
            ShowActivated = false;
            IsHitTestVisible = false;
            CloseButton.Visibility = Visibility.Collapsed;
        }

        UpdateCallback(currentUsagePercent);

        // Counts from the moment the window is shown; a window closed before that never starts it.
        var closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(timeout) };
        closeTimer.Tick += (_, _) =>
        {
            closeTimer.Stop();
            Close();
        };
        Loaded += (_, _) => closeTimer.Start();
    }

    /// <summary>
    /// Replaces the shown usage, marking it in a warning colour at or over the threshold.
    /// </summary>
    public void UpdateCallback(float usedPercentage)
    {
        UsageText.Text = string.Format(_culture, "{0:N1} % of {1:N0} MB used", usedPercentage, _sizeLimit);
        UsageText.Foreground = usedPercentage >= _thresholdPercent ? Brushes.OrangeRed : SystemColors.ControlTextBrush;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
