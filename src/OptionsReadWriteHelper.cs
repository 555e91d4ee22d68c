using WELNEVEL.Framework.Rawe.Core;
using System.ComponentModel.Composition;

namespace WELNEVEL.NAVIS
{
    /// <summary>
    /// Provides reading and writing abilities of the plugin properties to the application user settings.
    /// </summary>
    [Export(typeof(IPluginPropertiesConfigurationSectionHelper))]
    public class OptionsReadWriteHelper : IPluginPropertiesConfigurationSectionHelper
    {
        /// <summary>
        /// Reads the value of 'Options' property of application settings.
        /// </summary>
        /// <returns>
        /// Xml encoded value of 'Options' property of application settings.
        /// </returns>
        public string Read()
        {
            return Properties.Settings.Default.Options;
        }

        /// <summary>
        /// Writes xml encoded value to 'Options' property of application settings and save it into the configuration file.
        /// </summary>
        /// <param name="data">
        /// The string of any content (for example, Xml).
        /// </param>
        public void Write(string data)
        {            
            // Save writes all changed user-scoped settings to the user configuration file, not
            // only Options; without it the new value is lost when the process exits.
            Properties.Settings.Default.Options = data;
            Properties.Settings.Default.Save();
        }
    }
}
