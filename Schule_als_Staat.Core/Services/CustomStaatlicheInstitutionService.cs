/*
 * Converts the preset state institutions between enum values, integer ids and names, where the ids
 * are the negative enum values from -1 for Administrator to -6 for Warenlager.
 */
using Schule_als_Staat.Core.Data;

namespace Schule_als_Staat.Core.Services;

public static class CustomStaatlicheInstitutionService
{
    public static List<CustomStaatlicheInstitutionE> GetAllCustomStaatlicheInstitutionen()
    {
        return Enum.GetValues<CustomStaatlicheInstitutionE>().ToList();
    }

    public static List<int> GetAllCustomStaatlicheInstitutionenIds() 
    {
        return GetAllCustomStaatlicheInstitutionen().Select(GetCustomStaatlicheInstitutionId).ToList();
    }

    /// <summary>
    /// A plain cast, so an id with no matching member, such as 0 or 5, still returns an enum value.
    /// Its ToString name is then just the number.
    /// </summary>
    public static CustomStaatlicheInstitutionE GetCustomStaatlicheInstitutionFromId(int customStaatlicheInstitutionId)
    {
        return (CustomStaatlicheInstitutionE)customStaatlicheInstitutionId;
    }

    public static string GetCustomStaatlicheInstitutionName(CustomStaatlicheInstitutionE customStaatlicheInstitution)
    {
        return customStaatlicheInstitution.ToString();
    }

    public static int GetCustomStaatlicheInstitutionId(CustomStaatlicheInstitutionE customStaatlicheInstitution)
    {
        return (int)customStaatlicheInstitution;
    }
}
