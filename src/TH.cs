using System.Resources;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS
{
    /// <summary>
    /// Translator over the program's Resources.resx.
    /// </summary>
    public class TH : ATranslator<TH>
    {
        protected override ResourceManager ResourceManager
        {
            get { return Resources.ResourceManager; }
        }
    }
}
