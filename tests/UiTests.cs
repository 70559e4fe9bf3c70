/*
 * Drives the installer's windows and user controls in a headless Avalonia session. Most tests open
 * the main window, wait for the school list from the test server, then set combo box, text and
 * button state directly. They check which controls become enabled, which errors appear and what
 * the installation leaves on disk. Progress, error text and loading overlay controls are also
 * tested alone by calling their handlers and methods. Asynchronous results are awaited by polling,
 * and Dispatcher.UIThread.RunJobs runs queued UI work before synchronous assertions.
 */
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Data;
using Schule_als_Staat.Core.Services;
using Schule_als_Staat.Installer;
using Schule_als_Staat.Ui.Shared.SharedComponents;
using Xunit;
using static Schule_als_Staat.Core.Update.UpdateService;

[assembly: AvaloniaTestApplication(typeof(Schule_als_Staat.Tests.UiTests))]

namespace Schule_als_Staat.Tests;

/// <summary>
/// The installer's own App, windows and views, headless, against the server stand-in.
/// </summary>
public class UiTests
{
    /// <summary>
    /// The AvaloniaTestApplication attribute points at this class, so the headless test runner
    /// builds the App from here. With UseHeadlessDrawing off, rendering goes through Skia.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    private static async Task WartenBisAsync(Func<bool> bedingung)
    {
        // Polls at most 600 times, 50 ms apart, so about 30 seconds. The final Assert turns a
        // timeout into a test failure instead of a hang.
        for (var versuch = 0; versuch < 600 && !bedingung(); versuch++) await Task.Delay(50);
        Assert.True(bedingung());
    }

    /// <summary>
    /// FindControl returns null for an unknown name. The ! only silences the compiler, so a
    /// misspelled name fails later with a NullReferenceException.
    /// </summary>
    private static T Finde<T>(Control control, string name) where T : Control => control.FindControl<T>(name)!;

    /// <summary>
    /// Opens the main window as the program does and waits until the school list is loaded.
    /// </summary>
    private static async Task<(MainWindow Window, LoginToSchuleUserControl Login, ComboBox ComboBox)> ZeigeHauptfensterAsync()
    {
        await TestServer.StartAsync();
        var window = new MainWindow();
        window.Show();
        var login = (LoginToSchuleUserControl)window.Content!;
        // The user control and the ComboBox inside it share the name, so the lookup runs twice:
        // first in the login control's scope, then inside the user control.
        var comboBox = Finde<ComboBox>(Finde<SelectSchuleComboBoxUserControl>(login, "SelectSchuleComboBox"), "SelectSchuleComboBox");
        await WartenBisAsync(() => comboBox.IsEnabled);
        return (window, login, comboBox);
    }

    [AvaloniaFact]
    public async Task Hauptfenster_ZeigtDieAnmeldungMitIconUndCursor()
    {
        var (window, _, _) = await ZeigeHauptfensterAsync();

        Assert.Equal(WindowState.Maximized, window.WindowState);
        Assert.NotNull(window.Icon);
        Assert.NotNull(window.Cursor);
    }

    [AvaloniaFact]
    public async Task Schulliste_WirdVomServerGeladen()
    {
        var (_, _, comboBox) = await ZeigeHauptfensterAsync();

        // Item 0 is the prompt placeholder, followed by the schools in server order. Items may be
        // ComboBoxItems or plain values, so Content is unwrapped when present.
        Assert.Equal(["Wählen Sie eine Schule aus", "Gymnasium am Stadtpark", "Gesamtschule Nord"],
            comboBox.Items.Select(item => (item as ComboBoxItem)?.Content ?? item));
    }

    [AvaloniaFact]
    public async Task Eingaben_SchaltenPasswortUndInstallierenFrei()
    {
        var (window, login, comboBox) = await ZeigeHauptfensterAsync();
        var passwordTextBox = Finde<TextBox>(login, "PasswordTextBox");
        var installButton = Finde<Button>(login, "InstallButton");
        // The password box stays disabled until a real school is selected.
        Assert.False(passwordTextBox.IsEnabled);

        // Index 2 is the second school. A password of only spaces enables the box but not the
        // install button.
        comboBox.SelectedIndex = 2;
        passwordTextBox.Text = "   ";
        Dispatcher.UIThread.RunJobs();
        Assert.True(passwordTextBox.IsEnabled);
        Assert.False(installButton.IsEnabled);
        passwordTextBox.Focus();
        // The key release goes to the window and reaches the focused password box. With a blank
        // password, Enter must not start a login, so no error appears.
        window.KeyReleaseQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        Assert.False(Finde<ErrorTextBlock>(login, "ErrorTextBlock").IsVisible);

        passwordTextBox.Text = "Nord2026";
        Dispatcher.UIThread.RunJobs();
        Assert.True(installButton.IsEnabled);
        // Going back to the placeholder disables both controls again at once, without running
        // dispatcher jobs.
        comboBox.SelectedIndex = 0;
        Assert.False(passwordTextBox.IsEnabled);
        Assert.False(installButton.IsEnabled);
    }

    [AvaloniaFact]
    public async Task Anmeldung_MitFalschemPasswortPerEnter_ZeigtFehler()
    {
        var (window, login, comboBox) = await ZeigeHauptfensterAsync();
        // Index 1 is the school with Id 1, and the password is one the server rejects for it.
        comboBox.SelectedIndex = 1;
        var passwordTextBox = Finde<TextBox>(login, "PasswordTextBox");
        passwordTextBox.Text = "Nord2026";
        passwordTextBox.Focus();

        window.KeyReleaseQwerty(PhysicalKey.Enter, RawInputModifiers.None);

        var errorTextBlock = Finde<ErrorTextBlock>(login, "ErrorTextBlock");
        await WartenBisAsync(() => errorTextBlock.IsVisible);
        Assert.Equal("Das eingegebene Passwort ist falsch", errorTextBlock.Text);
        // After the failed login, the loading overlay must be hidden again.
        Assert.False(Finde<LoadingAnimationOverlayUserControl>(login, "LoadingAnimationOverlay").IsVisible);
    }

    [AvaloniaFact]
    public async Task Anmeldung_MitRichtigemPasswort_InstalliertAppsModuleZugangUndVerknuepfungen()
    {
        // The core directory and the system shortcut are removed so the installation starts from
        // nothing. The desktop folder is created because the desktop shortcut is written there and
        // the folder may not exist in a headless environment.
        if (Directory.Exists(Data.GetLocalCoreDirectoryPath())) Directory.Delete(Data.GetLocalCoreDirectoryPath(), true);
        File.Delete(Data.GetSchuleAlsStaatSystemShortCutPath());
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));
        var (_, login, comboBox) = await ZeigeHauptfensterAsync();
        comboBox.SelectedIndex = 1;
        Finde<TextBox>(login, "PasswordTextBox").Text = "Stadtpark2026";

        Finde<Button>(login, "InstallButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // Accepted credentials swap the login control's Content for an InstallUserControl. Its
        // progress bar's status text is then awaited until the install reports it is finished.
        await WartenBisAsync(() => login.Content is InstallUserControl);
        var statusTextBlock = Finde<TextBlock>(Finde<AppUpdateProgressbarUserControl>((Control)login.Content!, "AppUpdateProgressbar"), "StatusTextBlock");
        await WartenBisAsync(() => statusTextBlock.Text == "Schule als Staat wurde installiert ✔\uFE0F");
        // Every app in SaSAppE must have an executable, only school 1's three modules must be
        // present, and the credentials must have been stored.
        Assert.All(Enum.GetValues<SaSAppE>(), app => Assert.True(File.Exists(SaSAppService.GetLocalExecutableFilePath(app))));
        Assert.Equal(["Aktienmarkt/AktienmarktModul.dll", "Warenlager/WarenlagerModul.dll", "Zollamt/ZollamtModul.dll"], ModulService.GetAllModulRelativeFilePathsAsync().Order());
        Assert.Equal(new SchulCredentials(1, "Stadtpark2026"), await SchulCredentialsService.GetStoredSchulCredentialsAsync());
        foreach (var shortCutPath in new[] { Data.GetSchuleAlsStaatSystemShortCutPath(), Data.GetSchuleAlsStaatDesktopShortCutPath() })
        {
            // Both shortcuts are desktop entry files whose Exec line quotes the main app's
            // executable path.
            Assert.Contains($"Exec=\"{SaSAppService.GetLocalExecutableFilePath(SaSAppE.Schule_als_Staat)}\"", File.ReadAllText(shortCutPath));
        }
    }

    [AvaloniaFact]
    public async Task ServerNichtErreichbar_ZeigtFehlerStattAbsturz()
    {
        var (_, login, comboBox) = await ZeigeHauptfensterAsync();
        // Port 1 on loopback has no listener, so every request through the proxy fails. The
        // finally block restores the address because later tests use the same static DefaultProxy.
        var proxy = (WebProxy)HttpClient.DefaultProxy;
        var serverAdresse = proxy.Address;
        proxy.Address = new Uri("http://127.0.0.1:1");
        try
        {
            comboBox.SelectedIndex = 1;
            Finde<TextBox>(login, "PasswordTextBox").Text = "Stadtpark2026";
            Finde<Button>(login, "InstallButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var errorTextBlock = Finde<ErrorTextBlock>(login, "ErrorTextBlock");
            await WartenBisAsync(() => errorTextBlock.IsVisible);
            Assert.Equal("Ein unerwarteter Fehler ist aufgetreten", errorTextBlock.Text);

            // A fresh school selector, shown while the server is unreachable, puts the error text
            // in place of the school list as its selected item.
            var schulAuswahl = new SelectSchuleComboBoxUserControl();
            new Window { Content = schulAuswahl }.Show();
            var schulComboBox = Finde<ComboBox>(schulAuswahl, "SelectSchuleComboBox");
            await WartenBisAsync(() => Equals(schulComboBox.SelectedItem, "Ein unerwarteter Fehler ist aufgetreten"));

            // Showing an InstallUserControl starts installing for school 1. This fails and shows
            // its own error block.
            var installUserControl = new InstallUserControl(1, "Stadtpark2026");
            new Window { Content = installUserControl }.Show();
            await WartenBisAsync(() => Finde<ErrorTextBlock>(installUserControl, "ErrorTextBlock").IsVisible);
        }
        finally
        {
            proxy.Address = serverAdresse;
        }
    }

    [AvaloniaFact]
    public async Task Installation_ZeigtDenFehlerDesServers()
    {
        await TestServer.StartAsync();
        // Id 9 does not exist, so the server's error message must reach the install control's
        // error block word for word.
        var installUserControl = new InstallUserControl(9, "Stadtpark2026");
        new Window { Content = installUserControl }.Show();

        var errorTextBlock = Finde<ErrorTextBlock>(installUserControl, "ErrorTextBlock");
        await WartenBisAsync(() => errorTextBlock.IsVisible);
        Assert.Equal("Es gibt keine Schule mit der Id 9", errorTextBlock.Text);
    }

    [AvaloniaFact]
    public void Fortschrittsbalken_ZeigtGroesseUndProzentNurBeimDownload()
    {
        var progressbar = new AppUpdateProgressbarUserControl();
        var downloadSizeTextBlock = Finde<TextBlock>(progressbar, "DownloadSizeTextBlock");
        var downloadPercentageTextBlock = Finde<TextBlock>(progressbar, "DownloadPercentageTextBlock");
        // Three of eight megabytes gives 3/8 = 0.375 for the bar. The text shows 37%, so the
        // percentage is cut off, not rounded. The later event reporting 9 of 8 MB leaves the
        // display at the earlier values.
        const long megabyte = 1024 * 1024;

        progressbar.OnUpdateStatusChangedEventHandler(null, UpdateStatusE.STATUS_DOWNLOADING);
        progressbar.OnDownloadProgressChangedEventHandler(null, new OnDownloadProgressChangedEventArgs(3 * megabyte, 8 * megabyte));
        progressbar.OnDownloadProgressChangedEventHandler(null, new OnDownloadProgressChangedEventArgs(9 * megabyte, 8 * megabyte));
        Assert.True(downloadSizeTextBlock.IsVisible);
        Assert.Equal("3MB / 8MB", downloadSizeTextBlock.Text);
        Assert.Equal("37%", downloadPercentageTextBlock.Text);
        Assert.Equal(0.375, Finde<ProgressBar>(progressbar, "AppProgressbar").Value);

        // The finished status hides size and percentage and resets the bar to 0.
        progressbar.OnUpdateStatusChangedEventHandler(null, UpdateStatusE.STATUS_INSTALLATION_FINISHED);
        Assert.Equal("Installation abgeschlossen", Finde<TextBlock>(progressbar, "StatusTextBlock").Text);
        Assert.False(downloadSizeTextBlock.IsVisible || downloadPercentageTextBlock.IsVisible);
        Assert.Equal(0, Finde<ProgressBar>(progressbar, "AppProgressbar").Value);
    }

    [AvaloniaFact]
    public async Task FehlerText_WirdGezeigtVerblasstUndVersteckt()
    {
        var errorTextBlock = new ErrorTextBlock();
        errorTextBlock.FehlerZeigen("Erster Fehler");
        Assert.True(errorTextBlock.IsVisible);

        // Fade ends at opacity 0. Showing a new error restores full opacity.
        await errorTextBlock.Fade(TimeSpan.FromMilliseconds(150));
        Assert.Equal(0, errorTextBlock.Opacity);

        // For an ApiException, the shown text is the message field of the response body, not the
        // exception's own message.
        errorTextBlock.FehlerZeigen(new ApiException("Nicht gefunden", "{\"message\": \"Vom Server\"}"));
        Assert.Equal(1, errorTextBlock.Opacity);
        Assert.Equal("Vom Server", errorTextBlock.Text);
        errorTextBlock.HideFehler();
        Assert.False(errorTextBlock.IsVisible);
    }

    [AvaloniaFact]
    public async Task LadeOverlay_ZeigtDieBilderDesGifsNacheinander()
    {
        var overlay = new LoadingAnimationOverlayUserControl();
        // Single requires the overlay to hold exactly one Image.
        var image = overlay.GetLogicalDescendants().OfType<Image>().Single();
        var erstesBild = image.Source;

        Assert.NotNull(erstesBild);
        // The source changes from frame to frame even before Show is called.
        await WartenBisAsync(() => image.Source != erstesBild);
        // Show and Hide switch visibility and hit testing together.
        overlay.Show();
        Assert.True(overlay.IsVisible && overlay.IsHitTestVisible);
        overlay.Hide();
        Assert.False(overlay.IsVisible || overlay.IsHitTestVisible);
    }
}
