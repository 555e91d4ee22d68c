// Stand-in for WELNEVEL.SystemEx, which can't be had: only the members the program calls.
using System;
using System.Reflection;

namespace WELNEVEL.SystemEx.Localization.XamlMarkupExtension
{
    /// <summary>
    /// A binding source whose Value is the translator's text for the key.
    /// </summary>
    public class TranslationData
    {
        private readonly string _key;
        private readonly Type _translator;

        public TranslationData(string key, Type translator)
        {
            _key = key;
            _translator = translator;
        }

        public object Value
        {
            get
            {
                MethodInfo localise = _translator.GetMethod("Localise", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                return localise.Invoke(null, new object[] { _key });
            }
        }
    }
}
