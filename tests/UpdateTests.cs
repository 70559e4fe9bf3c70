/*
 * Tests the update services against the test server and the copy of its files placed next to the
 * test binaries. Each app test wipes the local core directory and reinstalls, then changes,
 * deletes or adds files. It then checks that the update check notices this, that an update
 * restores the server's file set and content, and that the main app update is only staged together
 * with a list of deletable files. Module tests do the same for school 1's modules, and the last
 * test traces the download progress arithmetic.
 */
using Schule_als_Staat.Core.Data;
using Schule_als_Staat.Core.Services;
using Schule_als_Staat.Core.Update;
using Xunit;
using static Schule_als_Staat.Core.Update.UpdateService;

namespace Schule_als_Staat.Tests;

public class UpdateTests
{
    /// <summary>
    /// The server's app and module files under this folder are the reference the restored local
    /// files are compared with.
    /// </summary>
    private static readonly string s_serverDaten = Path.Combine(AppContext.BaseDirectory, "data");

    private static readonly string s_hauptAppPfad = SaSAppService.GetLocalAppDirectoryPath(SaSAppE.Schule_als_Staat);

    private static async Task NeuInstallierenAsync(SaSAppE app)
    {
        await TestServer.StartAsync();
        // Deleting the whole core directory before installing gives each test a fresh
        // installation, independent of earlier tests.
        if (Directory.Exists(Data.GetLocalCoreDirectoryPath())) Directory.Delete(Data.GetLocalCoreDirectoryPath(), true);
        await new SaSAppUpdateService(app).InstallAppAsync();
    }

    [Fact]
    public async Task AppUpdateCheck_MeldetNurEineGeaenderteKopie()
    {
        await NeuInstallierenAsync(SaSAppE.Updater);
        var service = new SaSAppUpdateService(SaSAppE.Updater);

        Assert.False(await service.IsAppUpdateAvailableAsync());
        // Appending bytes to a freshly installed executable is enough to make the check report an
        // update.
        File.AppendAllText(SaSAppService.GetLocalExecutableFilePath(SaSAppE.Updater), "geändert");
        Assert.True(await service.IsAppUpdateAvailableAsync());
    }

    [Fact]
    public async Task AppUpdate_HoltGeaenderteUndFehlendeDateienUndLoeschtAlte()
    {
        await NeuInstallierenAsync(SaSAppE.Schule_als_Staat);
        // Three kinds of divergence at once: a changed file, a missing file and an extra file.
        File.WriteAllText(Path.Combine(s_hauptAppPfad, "Schule_als_Staat.exe"), "geändert");
        File.Delete(Path.Combine(s_hauptAppPfad, "de", "Texte.txt"));
        File.WriteAllText(Path.Combine(s_hauptAppPfad, "Alt.dll"), "alt");
        var service = new SaSAppUpdateService(SaSAppE.Schule_als_Staat);
        List<UpdateStatusE> status = [];
        service.OnUpdateStatusChanged += (_, e) => status.Add(e);

        await service.UpdateAppAsync();

        // The status events must arrive in exactly this order, each once.
        Assert.Equal([UpdateStatusE.STATUS_DOWNLOADING, UpdateStatusE.STATUS_INSTALLING, UpdateStatusE.STATUS_INSTALLATION_FINISHED], status);
        // After the update, the extra Alt.dll is gone and the deleted file is back.
        Assert.Equal(["de/Texte.txt", "Schule_als_Staat.exe"], SaSAppService.GetAllLocalRelativeAppFilePaths(SaSAppE.Schule_als_Staat).Order());
        Assert.Equal(File.ReadAllText(Path.Combine(s_serverDaten, "Apps", "Schule_als_Staat", "Schule_als_Staat.exe")),
            File.ReadAllText(Path.Combine(s_hauptAppPfad, "Schule_als_Staat.exe")));
        Assert.False(await service.IsAppUpdateAvailableAsync());
    }

    [Fact]
    public async Task Module_DerSchuleWerdenInstalliertGeprueftUndAktualisiert()
    {
        await TestServer.StartAsync();
        var service = new ModulUpdateService(1);
        await service.InstallModuleAsync();
        Assert.Equal(["Aktienmarkt", "Warenlager", "Zollamt"], Directory.GetDirectories(Data.GetLocalModuleDirectoryPath()).Select(Path.GetFileName).Order());
        Assert.False(await service.IsModulUpdateAvailable());

        var zollamtDll = Path.Combine(Data.GetLocalModulDirectoryPath(ModulE.Zollamt), "ZollamtModul.dll");
        File.WriteAllText(zollamtDll, "geändert");
        // A module folder that school 1 does not use also counts as an update, and the update
        // removes it again.
        Directory.CreateDirectory(Data.GetLocalModulDirectoryPath(ModulE.Arbeitsamt));
        File.WriteAllText(Path.Combine(Data.GetLocalModulDirectoryPath(ModulE.Arbeitsamt), "ArbeitsamtModul.dll"), "fremd");
        Assert.True(await service.IsModulUpdateAvailable());

        await service.UpdateModuleAsync();

        Assert.Equal(["Aktienmarkt/AktienmarktModul.dll", "Warenlager/WarenlagerModul.dll", "Zollamt/ZollamtModul.dll"], ModulService.GetAllModulRelativeFilePathsAsync().Order());
        Assert.Equal(File.ReadAllText(Path.Combine(s_serverDaten, "Module", "Zollamt", "ZollamtModul.dll")), File.ReadAllText(zollamtDll));
    }

    [Fact]
    public async Task HauptAppUpdate_WirdBereitgestelltOhneDieAppZuAendern()
    {
        await NeuInstallierenAsync(SaSAppE.Schule_als_Staat);
        File.WriteAllText(Path.Combine(s_hauptAppPfad, "Schule_als_Staat.exe"), "geändert");
        File.WriteAllText(Path.Combine(s_hauptAppPfad, "Alt.dll"), "alt");

        // Only the changed executable is downloaded into the update directory. The installed app
        // keeps its changed file and Alt.dll, and Alt.dll is recorded as deletable in the status
        // JSON.
        await SaSAppUpdateService.DownloadMainAppUpdate();

        Assert.Equal(["Schule_als_Staat.exe"], Directory.GetFiles(Data.GetSasUpdateDirectoryPath(), "*", SearchOption.AllDirectories).Select(Path.GetFileName));
        Assert.Equal("geändert", File.ReadAllText(Path.Combine(s_hauptAppPfad, "Schule_als_Staat.exe")));
        Assert.True(File.Exists(Path.Combine(s_hauptAppPfad, "Alt.dll")));
        Assert.True(await MainAppUpdateStatus.IsMainAppUpdateDownloaded());
        Assert.Equal(["Alt.dll"], (await MainAppUpdateStatus.GetObjectFromJson())!.RelativeFilePathsOfFilesThatCanBeDeletedList);
    }

    [Fact]
    public void DownloadFortschritt_IstEinBruchteilInMegabyte()
    {
        // 3 * 1024 * 1024 / 4 = 786432 bytes of 3145728 gives 0.25, which is 0.75 MB of 3 MB. A
        // total of 0 yields a percentage of 0 instead of a division by zero.
        var fortschritt = new OnDownloadProgressChangedEventArgs(3 * 1024 * 1024 / 4, 3 * 1024 * 1024);

        Assert.Equal(0.25, fortschritt.GetPercentage());
        Assert.Equal(0.75, fortschritt.GetMbDownloaded());
        Assert.Equal(3, fortschritt.GetMbTotal());
        Assert.Equal(0, new OnDownloadProgressChangedEventArgs(100, 0).GetPercentage());
    }
}
