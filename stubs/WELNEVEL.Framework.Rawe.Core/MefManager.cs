// Stand-in for WELNEVEL.Framework.Rawe.Core, which can't be had: only the members the program calls.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace WELNEVEL.Framework.Rawe.Core
{
    /// <summary>
    /// One MEF container over the entry assembly and this one. Used through Singleton&lt;MefManager&gt;.
    /// </summary>
    public class MefManager
    {
        private readonly CompositionContainer _container;

        public MefManager()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(MefManager).Assembly));
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && entry != typeof(MefManager).Assembly)
            {
                catalog.Catalogs.Add(new AssemblyCatalog(entry));
            }
            _container = new CompositionContainer(catalog);
        }

        public IEnumerable<T> GetExportedValues<T>()
        {
            return _container.GetExportedValues<T>();
        }

        public T GetExportedValue<T>()
        {
            return _container.GetExportedValue<T>();
        }

        /// <summary>
        /// Fills the imports of an object MEF did not create, without keeping it in the container.
        /// </summary>
        public void ComposeParts(object part)
        {
            _container.SatisfyImportsOnce(part);
        }
    }
}
