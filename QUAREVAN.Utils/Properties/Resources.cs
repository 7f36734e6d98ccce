using System.Resources;

namespace QUAREVAN.Properties
{
    /// <summary>
    /// The program's string resources (Resources.resx), read through Utils.Localization.
    /// </summary>
    public static class Resources
    {
        public static readonly ResourceManager ResourceManager = new ResourceManager("QUAREVAN.Properties.Resources", typeof(Resources).Assembly);
    }
}
