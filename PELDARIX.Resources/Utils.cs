/*
 * Looks up localized text in the Strings and Dictionaries resources, creating a new
 * ResourceManager on every call.
 */
using System.Globalization;
using System.Resources;

namespace PELDARIX.Resources;

public static class Utils
{
    public static string GetSpecificCultureString(string key, string culture)
    {   
        var loadedResource = new ResourceManager(typeof(Strings));
        
        // A neutral culture name such as "en" becomes a specific culture like "en-US" before the
        // lookup.
        return loadedResource.GetString(key, CultureInfo.CreateSpecificCulture(culture));
    }
    
    public static string GetString(string key)
    {   
        var loadedResource = new ResourceManager(typeof(Strings));
        
        // Uses CultureInfo.CurrentUICulture; a missing key returns null.
        return loadedResource.GetString(key);
    }
    
    public static string GetDictionaryString(string dictionary, string code)
    {
        var loadedResource = new ResourceManager(typeof(Dictionaries));

        // Dictionary "Country" with code "PL" reads the key "Country_PL".
        return loadedResource.GetString($"{dictionary}_{code}");
    }
    
    public static string GetDictionaryString(string dictionary, string code, string suffix)
    {
        var loadedResource = new ResourceManager(typeof(Dictionaries));

        // Adding the suffix "Short" gives the key "Country_PL_Short".
        return loadedResource.GetString($"{dictionary}_{code}_{suffix}");
    }

    /// <summary>
    /// Reads CurrentCulture, which can differ from the CurrentUICulture that GetString uses.
    /// </summary>
    public static string CurrentLanguage => CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
}
