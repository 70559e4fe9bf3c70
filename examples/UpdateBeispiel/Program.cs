// Example of Core.Update. With the server stand-in running (see README), it checks the copy
// installed under Data's paths for app and module updates and updates the Updater, the Uninstaller
// and the modules; the main app's update is only staged, as the running main app cannot replace
// itself. Argument: the school id (default 1).
using Schule_als_Staat.Core.Services;
using Schule_als_Staat.Core.Update;

var schulId = args.Length > 0 ? int.Parse(args[0]) : 1;

foreach (var app in new[] { SaSAppE.Updater, SaSAppE.Uninstaller })
{
    var appUpdateService = new SaSAppUpdateService(app);
    appUpdateService.OnUpdateStatusChanged += (_, status) => Console.WriteLine($"{app}: {UpdateService.GetUpdateStatusString(status)}");
    appUpdateService.OnDownloadProgressChanged += (_, e) => Console.WriteLine($"{app}: {e.GetMbDownloaded()}MB / {e.GetMbTotal()}MB ({(int)(e.GetPercentage() * 100)}%)");
    var isAppUpdateAvailable = await appUpdateService.IsAppUpdateAvailableAsync();
    Console.WriteLine($"{app}: Update verfügbar: {isAppUpdateAvailable}");
    if (isAppUpdateAvailable) await appUpdateService.UpdateAppAsync();
}

var modulUpdateService = new ModulUpdateService(schulId);
modulUpdateService.OnUpdateStatusChanged += (_, status) => Console.WriteLine($"Module: {UpdateService.GetUpdateStatusString(status)}");
modulUpdateService.OnDownloadProgressChanged += (_, e) => Console.WriteLine($"Module: {(int)(e.GetPercentage() * 100)}%");
var isModulUpdateAvailable = await modulUpdateService.IsModulUpdateAvailable();
Console.WriteLine($"Module der Schule {schulId}: Update verfügbar: {isModulUpdateAvailable}");
if (isModulUpdateAvailable) await modulUpdateService.UpdateModuleAsync();

var isMainAppUpdateAvailable = await new SaSAppUpdateService(SaSAppE.Schule_als_Staat).IsAppUpdateAvailableAsync();
Console.WriteLine($"{SaSAppE.Schule_als_Staat}: Update verfügbar: {isMainAppUpdateAvailable}");
if (!isMainAppUpdateAvailable) return;
await SaSAppUpdateService.DownloadMainAppUpdate();
var mainAppUpdateStatus = await MainAppUpdateStatus.GetObjectFromJson();
Console.WriteLine($"Update der Hauptanwendung bereitgestellt in {Schule_als_Staat.Core.Data.Data.GetSasUpdateDirectoryPath()}: {mainAppUpdateStatus?.IsDownloaded}");
Console.WriteLine($"Später zu löschen: {string.Join(", ", mainAppUpdateStatus?.RelativeFilePathsOfFilesThatCanBeDeletedList ?? [])}");
