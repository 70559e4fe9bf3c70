/*
 * Derives file names, display names and install paths for the three shipped executables, and can
 * launch them. Each app lives in a subfolder of the core directory named after its enum member,
 * which holds an executable of the same name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Schule_als_Staat.Core.Services;

/// <summary>
/// ToString of these members builds the folder and exe names, so renaming a member moves its
/// expected install location.
/// </summary>
public enum SaSAppE
{
    Schule_als_Staat,
    Updater,
    Uninstaller
}

public static class SaSAppService
{
    /// <summary>
    /// Uses the identifier, giving e.g. Schule_als_Staat.exe, whereas GetDisplayName gives Schule
    /// als Staat.
    /// </summary>
    public static string GetExeFileName(SaSAppE app)
    {
        return $"{app}.exe";
    }
    public static string GetTempZipFileName(SaSAppE app)
    {
        return $"{app}-Temp.zip";
    }
    public static string GetDisplayName(SaSAppE app)
    {
        return app switch
        {
            SaSAppE.Schule_als_Staat => "Schule als Staat",
            SaSAppE.Updater => "Updater",
            SaSAppE.Uninstaller => "Uninstaller",
            _ => throw new NotImplementedException()
        };
    }
    public static string GetLocalAppDirectoryPath(SaSAppE app)
    {
        return Path.Combine(Data.Data.GetLocalCoreDirectoryPath(), app.ToString());
    }

    public static string GetLocalExecutableFilePath(SaSAppE app)
    {
        return Path.Combine(GetLocalAppDirectoryPath(app), GetExeFileName(app));
    }

    /// <summary>
    /// UseShellExecute starts the file through the operating system shell, and a missing executable
    /// makes Process.Start throw.
    /// </summary>
    public static void StartApp(SaSAppE saSAppE)
    {
        ProcessStartInfo processStartInfo = new ProcessStartInfo
        {
            FileName = GetLocalExecutableFilePath(saSAppE),
            UseShellExecute = true
        };
        Process.Start(processStartInfo);
    }

    /// <summary>
    /// Lists recursively, returning paths relative to the app folder, including files in nested
    /// subfolders.
    /// </summary>
    public static List<string> GetAllLocalRelativeAppFilePaths(SaSAppE app)
    {
        return Directory.GetFiles(GetLocalAppDirectoryPath(app), "*", SearchOption.AllDirectories).Select(absolutePath => Path.GetRelativePath(GetLocalAppDirectoryPath(app), absolutePath)).ToList();
    }
}
