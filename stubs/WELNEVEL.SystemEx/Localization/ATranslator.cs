// Stand-in for WELNEVEL.SystemEx, which can't be had: only the members the program calls.
using System.Resources;

namespace WELNEVEL.SystemEx.Localization
{
    /// <summary>
    /// Looks up localised strings in the resources that T supplies.
    /// </summary>
    public abstract class ATranslator<T> where T : ATranslator<T>, new()
    {
        private static readonly T _translator = new T();

        protected abstract ResourceManager ResourceManager { get; }

        public static string Localise(string key)
        {
            return _translator.ResourceManager.GetString(key);
        }
    }
}
