// Stand-in for WELNEVEL.Framework.Rawe.Core, which can't be had: only the members the program calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;

namespace WELNEVEL.Framework.Rawe.Core
{
    /// <summary>
    /// Keeps every plug-in's settings as XML through the section helper: an element per plug-in
    /// type, a child per property, its text written by the property type's TypeConverter.
    /// </summary>
    [Export(typeof(IPluginPropertiesManager))]
    public class PluginPropertiesManager : IPluginPropertiesManager
    {
        private readonly IPluginPropertiesConfigurationSectionHelper _helper;

        /// <summary>
        /// Sets each plug-in's saved properties once all of them are imported.
        /// </summary>
        [ImportingConstructor]
        public PluginPropertiesManager([ImportMany] IEnumerable<IPluginProperties> pluginProperties,
                                       IPluginPropertiesConfigurationSectionHelper helper)
        {
            PluginProperties = pluginProperties.ToList();
            _helper = helper;

            string data = _helper.Read();
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            XElement root = XElement.Parse(data);
            foreach (IPluginProperties plugin in PluginProperties)
            {
                XElement element = root.Element(plugin.GetType().FullName);
                if (element == null)
                {
                    continue;
                }
                foreach (var property in PluginSettings.Of(plugin.GetType()))
                {
                    XElement value = element.Element(property.Name);
                    if (value != null)
                    {
                        property.SetValue(plugin, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.Value));
                    }
                }
            }
        }

        public List<IPluginProperties> PluginProperties { get; private set; }

        public void Save()
        {
            var root = new XElement("Options",
                PluginProperties.Select(plugin => new XElement(plugin.GetType().FullName,
                    PluginSettings.Of(plugin.GetType()).Select(property => new XElement(property.Name,
                        TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(plugin)))))));
            _helper.Write(root.ToString());
        }
    }
}
