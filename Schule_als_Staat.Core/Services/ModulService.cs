/*
 * Maps the six loadable modules to ids, folder names and assembly file names, and lists the module
 * files installed on disk. Names come from the enum identifiers, so a module's folder, dll name
 * and id all follow from its ModulE member. The file-listing methods read the directories that
 * Data builds.
 */
using Schule_als_Staat.Core.Data;

namespace Schule_als_Staat.Core.Services;

/// <summary>
/// Ids start at 1, and four members share names with CustomStaatlicheInstitutionE members but not
/// their numbers.
/// </summary>
public enum ModulE
{
    Aktienmarkt = 1,
    Zollamt = 2,
    Ordnungsamt = 3,
    Arbeitsamt = 4,
    Warenlager = 5,
    Unternehmen = 6
}

public static class ModulService
{
    public static List<ModulE> GetAllModules()
    {
        return Enum.GetValues<ModulE>().ToList();
    }
    public static List<string> GetAllModuleNames()
    {
        return GetAllModules().Select(GetModulName).ToList();
    }
    public static string GetModulFolderName(ModulE modul)
    {
        return GetModulName(modul) ?? "";
    }
    public static string GetModulName(ModulE modulE)
    {
        return modulE.ToString();
    }
    /// <summary>
    /// Appends Modul.dll to the member name, e.g. Aktienmarkt gives AktienmarktModul.dll.
    /// </summary>
    public static string GetModulDllName(ModulE modul)
    {
        return GetModulName(modul) + "Modul.dll";
    }
    public static string GetModulTempZipFileName()
    {
        return "Modul-Dateien.zip";
    }
    public static int GetModulId(ModulE modul)
    {
        return (int)modul;
    }

    /// <summary>
    /// A plain cast with no range check, so an id outside 1 to 6 yields an unnamed enum value.
    /// </summary>
    public static ModulE GetModulEnumFromIndex(int modulId)
    {
        return (ModulE)modulId;
    }

    public static List<string> GetAllModuleDllNames()
    {
        return GetAllModules().Select(GetModulDllName).ToList();
    }

    public static bool GetIsCustomStaatlicheInstitutionEinModul(CustomStaatlicheInstitutionE customStaatlicheInstitution)
    {
        // Compares the underlying negative numbers from Warenlager (-6) to Zollamt (-3) inclusive.
        // Warenlager, Arbeitsamt, Ordnungsamt and Zollamt therefore count as modules, while Bank
        // (-2) and Administrator (-1) do not.
        if (customStaatlicheInstitution >= CustomStaatlicheInstitutionE.Warenlager && customStaatlicheInstitution <= CustomStaatlicheInstitutionE.Zollamt) return true;

        return false;
    }

    public static bool DoesModulExistLocally(ModulE modul)
    {
        // Looks for the module dll in the main app's directory, <core>/Schule_als_Staat, not in
        // the Module folder.
        return File.Exists(Path.Combine(SaSAppService.GetLocalAppDirectoryPath(SaSAppE.Schule_als_Staat), GetModulDllName(modul)));
    }

    public static List<string> GetAllModulRelativeFilePathsAsync() 
    {
        List<string> modulfilePaths = [];

        // Paths are relative to the Module root, so each starts with its module's folder name.
        // Files lying directly in the root, outside any module folder, are not listed.
        string moduleDirectoryPath = Data.Data.GetLocalModuleDirectoryPath();
        string[] allModulDirectories = Directory.GetDirectories(moduleDirectoryPath);
        foreach (string modulDirectoryPath in allModulDirectories)
        {
            modulfilePaths.AddRange(Directory.GetFiles(modulDirectoryPath, "*", SearchOption.AllDirectories).Select(absoluteFilePath => Path.GetRelativePath(moduleDirectoryPath, absoluteFilePath)).ToList());
        }

        return modulfilePaths;
    }
}
