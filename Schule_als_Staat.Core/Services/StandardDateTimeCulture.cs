/*
 * Supplies a new German (de-DE) culture object on each call.
 */
using System.Globalization;

namespace Schule_als_Staat.Core.Services;

public static class StandardDateTimeCulture
{
    public static CultureInfo GetCultureInfo()
    {
        return new CultureInfo("de-DE");
    }
}
