/*
 * Shows the state of an app update in a status text, a progress bar and two download labels.
 * Status-change events set the status text, show the size and percentage labels only while
 * downloading, and reset the bar once installation finishes. Download-progress events fill those
 * labels and the bar from a fraction between 0 and 1. The Show methods set fixed status texts
 * directly.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Schule_als_Staat.Core.Update;

namespace Schule_als_Staat.Ui.Shared.SharedComponents;

public partial class AppUpdateProgressbarUserControl : UserControl
{
    public AppUpdateProgressbarUserControl()
    {
        InitializeComponent();
    }

    public void OnUpdateStatusChangedEventHandler(object? sender, UpdateService.UpdateStatusE e)
    {
        StatusTextBlock.Text = UpdateService.GetUpdateStatusString(e);

        // Any status other than downloading hides both download labels.
        bool isDownloading = e == UpdateService.UpdateStatusE.STATUS_DOWNLOADING;

        DownloadSizeTextBlock.IsVisible = isDownloading;
        DownloadPercentageTextBlock.IsVisible = isDownloading;

        // Only a finished installation resets the bar; other statuses leave its value unchanged.
        if (e == UpdateService.UpdateStatusE.STATUS_INSTALLATION_FINISHED)
        {
            AppProgressbar.Value = 0;
        }
    }

    public void OnDownloadProgressChangedEventHandler(object? sender,
        UpdateService.OnDownloadProgressChangedEventArgs e)
    {
        var percentage = e.GetPercentage();

        // Percentage is a fraction, so values above 1 are dropped and the labels and bar keep
        // their last values.
        if (percentage > 1)
        {
            return;
        }

        var totalMb = e.GetMbTotal();
        var downloadedMb = e.GetMbDownloaded();

        // With a total of zero the size text keeps its previous value, while the percentage and
        // bar still update.
        if (totalMb != 0)
        {
            DownloadSizeTextBlock.Text = $"{downloadedMb}MB / {totalMb}MB";
        }

        // The cast truncates, so 0.999 shows as 99%.
        DownloadPercentageTextBlock.Text = $"{(int)(percentage * 100)}%";

        this.SetProgressBarValue(percentage);
    }

    public void SetProgressBarStatusText(string text)
    {
        StatusTextBlock.Text = text;
    }

    public void SetProgressBarValue(double percentage)
    {
        AppProgressbar.Value = percentage;
    }

    public void ShowLookingForUpdate()
    {
        StatusTextBlock.Text = "Nach Updates suchen";
    }

    public void ShowUpdateAvailable()
    {
        // Only this method sets the bold blue style, and the other methods change just the text,
        // so the style stays in place afterwards.
        StatusTextBlock.FontWeight = FontWeight.Bold;
        StatusTextBlock.Foreground = Brushes.CornflowerBlue;
        StatusTextBlock.Text = "Update verfügbar ❤\uFE0F";
    }

    public void ShowAppUpToDate()
    {
        StatusTextBlock.Text = "Aktuellste Version ist bereits installiert ✔\uFE0F";
    }
}
