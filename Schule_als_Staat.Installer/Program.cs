/*
 * Starts the Avalonia desktop app with platform detection, the Inter font and trace logging of
 * warnings and above, and also holds helpers for running commands through sudo.
 * CheckSudoPrivileges asks sudo non-interactively whether it can run without a password.
 * ExecuteSudoCommand starts sudo reading its password from standard input, gets that password from
 * PromptForSudoPassword, and reports the result on the console. PromptForSudoPassword tries a
 * zenity password dialog and falls back to a console prompt if zenity cannot be started.
 */
using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;

namespace Schule_als_Staat.Installer
{
    internal class Program
    {
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace(LogEventLevel.Warning);

        public static bool CheckSudoPrivileges()
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "sudo",
                    Arguments = "-n true", // -n deaktiviert die Passwortabfrage
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                });

                process!.WaitForExit();
                // Exit code 0 means sudo ran true without asking for a password, for example
                // through cached credentials or a passwordless rule; a failure to start sudo lands
                // in the catch and counts as false.
                return process.ExitCode == 0;
            }
            catch
            {
                return false;
            }
        }

        public static bool ExecuteSudoCommand(string command)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "sudo",
                    Arguments = $"-S {command}", // -S erlaubt das Passwort über STDIN
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                });

                // Eingabe des Passworts.
                var password = PromptForSudoPassword();
                // Null comes from a cancelled zenity dialog or from ended console input, and an
                // empty line is treated the same way.
                if (string.IsNullOrEmpty(password))
                {
                    Console.WriteLine("Kein Passwort eingegeben.");
                    return false;
                }

                process!.StandardInput.WriteLine(password);
                // Closing stdin signals the end of input, so sudo does not wait for more lines
                // after the password.
                process.StandardInput.Close();

                // Both streams are read at once, so a full error pipe cannot block sudo.
                var errorOutputTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // This blocks until the error stream has been read to its end, which happens once
                // sudo closes it.
                string errorOutput = errorOutputTask.Result;
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    Console.WriteLine($"Ausgabe: {output}");
                    return true;
                }
                else
                {
                    Console.WriteLine($"Fehler bei sudo-Befehl: {errorOutput}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Fehler beim Ausführen des sudo-Befehls: {ex.Message}");
                return false;
            }
        }

        public static string? PromptForSudoPassword()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "zenity",
                    Arguments = "--password --title=\"Sudo-Passwort erforderlich\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };

                using var process = Process.Start(psi);
                // TrimEnd drops only the newline zenity prints after the entry.
                string password = process!.StandardOutput.ReadToEnd().TrimEnd('\n');
                process.WaitForExit();

                // A non-zero exit, such as cancelling the dialog, yields null rather than whatever
                // text was read.
                return process.ExitCode == 0 ? password : null;
            }
            catch
            {
                // Fallback auf Konsoleneingabe
                Console.WriteLine("Zenity nicht verfügbar oder fehlerhaft. Fallback auf Konsolenprompt...");
                Console.Write("Sudo-Passwort eingeben: ");
                // ReadLine returns null when standard input has ended.
                return Console.ReadLine();
            }
        }
    }
}
