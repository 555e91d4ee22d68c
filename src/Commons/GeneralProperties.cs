using System.ComponentModel.Composition;
using System.Windows.Controls;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.NAVIS.Commons
{
    /// <summary>
    /// General settings of the program. With no plug-in info and no control of its own, the options
    /// window titles it opt_general_title and edits it in the property grid.
    /// </summary>
    [Export]
    public class GeneralProperties : APluginProperties<GeneralProperties>
    {
        public override IPluginInfo GetPluginInfo()
        {
            return null;
        }

        public override UserControl GetControl()
        {
            return null;
        }
    }
}
