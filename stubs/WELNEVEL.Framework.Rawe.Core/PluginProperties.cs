// Stand-in for WELNEVEL.Framework.Rawe.Core, which can't be had: only the members the program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using WELNEVEL.SystemEx;

namespace WELNEVEL.Framework.Rawe.Core
{
    public interface IPluginInfo
    {
        string Title { get; }
    }

    /// <summary>
    /// Settings of one plug-in. Every implementation is a MEF part.
    /// </summary>
    [InheritedExport(typeof(IPluginProperties))]
    public interface IPluginProperties : ICloneable
    {
        IPluginInfo GetPluginInfo();

        UserControl GetControl();

        void Update(IPluginProperties source);
    }

    public abstract class APluginProperties<T> : IPluginProperties where T : APluginProperties<T>, new()
    {
        /// <summary>
        /// The container's shared export of T.
        /// </summary>
        public static T Instance
        {
            get { return Singleton<MefManager>.Instance.GetExportedValue<T>(); }
        }

        public abstract IPluginInfo GetPluginInfo();

        public abstract UserControl GetControl();

        public object Clone()
        {
            var copy = new T();
            copy.Update(this);
            return copy;
        }

        public void Update(IPluginProperties source)
        {
            foreach (PropertyInfo property in PluginSettings.Of(typeof(T)))
            {
                property.SetValue(this, property.GetValue(source));
            }
        }
    }

    internal static class PluginSettings
    {
        /// <summary>
        /// The public read/write properties of a plug-in's settings.
        /// </summary>
        internal static IEnumerable<PropertyInfo> Of(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                       .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0);
        }
    }

    public interface IPluginPropertiesConfigurationSectionHelper
    {
        string Read();

        void Write(string data);
    }

    public interface IPluginPropertiesManager
    {
        List<IPluginProperties> PluginProperties { get; }

        void Save();
    }
}
