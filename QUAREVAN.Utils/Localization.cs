using System;

namespace QUAREVAN.Utils
{
    /// <summary>
    /// Reads the program's localized strings (QUAREVAN.Properties.Resources).
    /// </summary>
    public static class Localization
    {
        public static String GetString(String key)
        {
            return Properties.Resources.ResourceManager.GetString(key);
        }
    }
}
