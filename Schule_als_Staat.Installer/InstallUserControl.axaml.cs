/*
 * Runs the whole installation once the control is loaded. On Linux it first obtains root for the
 * folders that need it. It then installs each app of SaSAppE and the school's modules, stores the
 * school's credentials and writes the shortcuts. Every update service reports to the one
 * AppUpdateProgressbar, so the bar restarts for each app. The steps run strictly in order; the
 * first exception stops the rest and is shown in ErrorTextBlock without fading.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Data;
using Schule_als_Staat.Core.Services;
using Schule_als_Staat.Core.Update;

namespace Schule_als_Staat.Installer
{
    public partial class InstallUserControl : UserControl
    {
        private readonly int m_schulId;
        private readonly string m_passwort;

        /// <summary>
        /// Installs once shown, for the school whose password the server confirmed.
        /// </summary>
        public InstallUserControl(int schulId, string passwort)
        {
            InitializeComponent();
            m_schulId = schulId;
            m_passwort = passwort;
            // Installation starts from Loaded, not from the constructor, so it begins once the
            // control is in a visual tree.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// As an async void handler it has no caller to report to, so failures from the install
        /// steps end in the catch blocks below.
        /// </summary>
        private async void OnLoaded(object? sender, RoutedEventArgs e)
        {
            // On Linux, Data's core folder and the system shortcut need root: one sudo call makes them
            // writable for this user.
            if (OperatingSystem.IsLinux() && !Program.CheckSudoPrivileges() && !Program.ExecuteSudoCommand(GetSudoCommand()))
            {
                // Returns before any download, leaving nothing installed.
                ErrorTextBlock.FehlerZeigen("Ohne Administratorrechte kann Schule als Staat nicht installiert werden", fade: false);
                return;
            }

            try
            {
                // Apps install in the enum's declaration order, and each one finishes before the
                // next starts.
                foreach (var app in Enum.GetValues<SaSAppE>())
                {
                    var appUpdateService = new SaSAppUpdateService(app);
                    // A new service is made for each app and wired to the same bar's handlers; the
                    // services are not kept.
                    appUpdateService.OnUpdateStatusChanged += AppUpdateProgressbar.OnUpdateStatusChangedEventHandler;
                    appUpdateService.OnDownloadProgressChanged += AppUpdateProgressbar.OnDownloadProgressChangedEventHandler;
                    await appUpdateService.InstallAppAsync();
                }

                var modulUpdateService = new ModulUpdateService(m_schulId);
                modulUpdateService.OnUpdateStatusChanged += AppUpdateProgressbar.OnUpdateStatusChangedEventHandler;
                modulUpdateService.OnDownloadProgressChanged += AppUpdateProgressbar.OnDownloadProgressChangedEventHandler;
                await modulUpdateService.InstallModuleAsync();

                // Credentials are stored only after every download has succeeded, so a failed
                // install stores none.
                await SchulCredentialsService.StoreSchulCredentialsAsync(m_schulId, m_passwort);
                CreateShortCuts();

                // Sets the bar to full explicitly, whatever the last progress event left.
                AppUpdateProgressbar.SetProgressBarValue(1);
                AppUpdateProgressbar.SetProgressBarStatusText("Schule als Staat wurde installiert ✔\uFE0F");
            }
            catch (ApiException ex)
            {
                // The ApiException itself is passed on, unlike in the generic case below.
                ErrorTextBlock.FehlerZeigen(ex, fade: false);
            }
            catch (Exception)
            {
                ErrorTextBlock.FehlerZeigen(fade: false);
            }
        }

        /// <summary>
        /// Builds one sh -c line: it creates the core folder and the shortcut's folder, creates the
        /// shortcut as an empty file, then hands both to the current user, the core folder
        /// recursively. Each path is wrapped in single quotes so that spaces survive.
        /// </summary>
        private static string GetSudoCommand()
        {
            var coreDirectoryPath = Data.GetLocalCoreDirectoryPath();
            var systemShortCutPath = Data.GetSchuleAlsStaatSystemShortCutPath();
            return $"sh -c \"mkdir -p '{coreDirectoryPath}' '{Path.GetDirectoryName(systemShortCutPath)}' && touch '{systemShortCutPath}'" +
                   $" && chown -R {Environment.UserName} '{coreDirectoryPath}' '{systemShortCutPath}'\"";
        }

        /// <summary>
        /// Writes the shortcuts to the main app at Data's system and desktop paths; on Windows also the
        /// uninstall entry that points at the Uninstaller.
        /// </summary>
        private static void CreateShortCuts()
        {
            // The name appears both in the shortcut and as the uninstall entry's DisplayName.
            var displayName = SaSAppService.GetDisplayName(SaSAppE.Schule_als_Staat);
            var executableFilePath = SaSAppService.GetLocalExecutableFilePath(SaSAppE.Schule_als_Staat);
            // A user without a desktop folder gets no rooted desktop path from Data, and no desktop shortcut.
            foreach (var shortCutPath in new[] { Data.GetSchuleAlsStaatSystemShortCutPath(), Data.GetSchuleAlsStaatDesktopShortCutPath() }.Where(Path.IsPathRooted))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(shortCutPath)!);
                if (OperatingSystem.IsWindows())
                {
                    // Uses late-bound COM: WScript.Shell builds a .lnk shortcut, which Save writes
                    // to shortCutPath.
                    dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")!)!;
                    var shortCut = shell.CreateShortcut(shortCutPath);
                    shortCut.TargetPath = executableFilePath;
                    shortCut.Save();
                }
                else
                {
                    // Writes a desktop entry; Exec quotes the path, so a path with spaces still
                    // starts.
                    File.WriteAllText(shortCutPath, $"[Desktop Entry]\nType=Application\nName={displayName}\nExec=\"{executableFilePath}\"\nTerminal=false\n");
                }
            }

            if (OperatingSystem.IsWindows())
            {
                // Writing under HKEY_LOCAL_MACHINE needs administrator rights. CreateSubKey opens
                // the key if it already exists.
                using var uninstallKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Data.GetRegistryKeyPathForSystem());
                uninstallKey.SetValue("DisplayName", displayName);
                uninstallKey.SetValue("UninstallString", SaSAppService.GetLocalExecutableFilePath(SaSAppE.Uninstaller));
            }
        }

        private void ExitButton_OnClick(object? sender, RoutedEventArgs e)
        {
            // Ends the process at once with exit code 0.
            Environment.Exit(0);
        }
    }
}
