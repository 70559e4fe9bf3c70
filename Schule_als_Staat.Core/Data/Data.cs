/*
 * Builds the install layout for the application and holds shared enums and German display strings.
 * Every path helper derives from GetLocalCoreDirectoryPath. That method picks Program Files on
 * Windows and /opt on Linux, and throws NotImplementedException on any other OS, so each helper
 * throws there too. Module, update and app paths nest under that core directory. Shortcut paths
 * instead use the system program menu, the desktop, or /usr/share/applications.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using Schule_als_Staat.Core.Services;

namespace Schule_als_Staat.Core.Data;

/// <summary>
/// Declared without explicit values, so the members are numbered 0 to 4 in order, and reordering
/// them changes their numbers.
/// </summary>
public enum UnitTypeE
{
    Benutzer,
    Unternehmen,
    StaatlicheInstitution,
    CustomStaatlicheInstitution,
    Schulklasse
}

public static class Data
{
    /// <summary>
    /// nameof yields the member's identifier, Schule_als_Staat with underscores, not the spaced
    /// display name that the shortcuts and the registry key use.
    /// </summary>
    public const string CoreDirectoryName = nameof(SaSAppE.Schule_als_Staat);
    public static string GetSasUpdateStatusFilePath()
    {
        return Path.Combine(GetLocalCoreDirectoryPath(), "SasUpdateStatus.json");
    }
    public static string GetSasUpdateDirectoryPath()
    {
        return Path.Combine(GetLocalCoreDirectoryPath(), "Schule-als-Staat-Update");
    }
    /// <summary>
    /// Returns a key path relative to a registry hive whose last segment is the display name, so it
    /// ends in Uninstall\Schule als Staat.
    /// </summary>
    public static string GetRegistryKeyPathForSystem()
    {
        return "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + SaSAppService.GetDisplayName(SaSAppE.Schule_als_Staat);
    }
    public static string GetLocalModuleDirectoryPath()
    {
        return Path.Combine(GetLocalCoreDirectoryPath(), "Module");
    }
    /// <summary>
    /// Combines the module root with the enum member name, e.g. Zollamt gives
    /// &lt;core&gt;/Module/Zollamt.
    /// </summary>
    public static string GetLocalModulDirectoryPath(ModulE modul)
    {
        return Path.Combine(GetLocalModuleDirectoryPath(), ModulService.GetModulName(modul));
    }
    public static string GetLocalCoreDirectoryPath()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), CoreDirectoryName);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return Path.Combine("/opt", CoreDirectoryName);
        }
        else
        {
            throw new NotImplementedException("Plattform wird nicht unterstützt");
        }
    }
    /// <summary>
    /// Windows uses a .lnk file in the all-users Start menu programs folder, and Linux uses a
    /// .desktop entry in the system applications folder.
    /// </summary>
    public static string GetSchuleAlsStaatSystemShortCutPath()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), SaSAppService.GetDisplayName(SaSAppE.Schule_als_Staat) + ".lnk");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return Path.Combine("/usr/share/applications", SaSAppService.GetDisplayName(SaSAppE.Schule_als_Staat) + ".desktop");
        }
        else
        {
            throw new NotImplementedException("Plattform wird nicht unterstützt");
        }
    }
    /// <summary>
    /// Uses the same file names as the system shortcut, but places them in the current user's
    /// desktop folder on both platforms.
    /// </summary>
    public static string GetSchuleAlsStaatDesktopShortCutPath()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), SaSAppService.GetDisplayName(SaSAppE.Schule_als_Staat) + ".lnk");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), SaSAppService.GetDisplayName(SaSAppE.Schule_als_Staat) + ".desktop");
        }
        else
        {
            throw new NotImplementedException("Plattform wird nicht unterstützt");
        }
    }
}

/// <summary>
/// The values are negative and differ from ModulE, where Zollamt is 2 rather than -3, so a cast
/// between the two enums does not map like-named members.
/// </summary>
public enum CustomStaatlicheInstitutionE
{
    Administrator = -1,
    Bank = -2,
    Zollamt = -3,
    Ordnungsamt = -4,
    Arbeitsamt = -5,
    Warenlager = -6
}

public enum TransaktionsTyp_e
{
    Überweisung,
    Gehaltsauszahlung,
    BankkontoEinzahlung,
    BankkontoAbbuchung
}

#pragma warning disable IDE1006 // Benennungsstile
public static class Konstanten
{
    public const string ProductionServerBaseAdress = "http://api.planspiel.example:5000";

    /// <summary>
    /// Benutzer and Unternehmen return the same word for singular and plural, and any value outside
    /// the five members throws NotImplementedException.
    /// </summary>
    public static string GetUnitTypeName(UnitTypeE unitType, SingularPluralEnum singularPluralEnum)
    {
        return unitType switch
        {
            UnitTypeE.Benutzer => "Benutzer",
            UnitTypeE.Unternehmen => "Unternehmen",
            UnitTypeE.StaatlicheInstitution => singularPluralEnum == SingularPluralEnum.Singular ? "Staatliche Institution" : "Staatliche Institutionen",
            UnitTypeE.CustomStaatlicheInstitution => singularPluralEnum == SingularPluralEnum.Singular ? "Voreingestellte Staatliche Institution" : "Voreingestellten Staatlichen Institutionen",
            UnitTypeE.Schulklasse => singularPluralEnum == SingularPluralEnum.Singular ? "Schulklasse" : "Schulklassen",
            _ => throw new NotImplementedException(),
        };
    }
    public enum SingularPluralEnum
    {
        Singular,
        Plural
    }
}
#pragma warning restore IDE1006 // Benennungsstile
