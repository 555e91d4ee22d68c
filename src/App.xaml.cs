using System.Windows;

namespace WELNEVEL.NAVIS
{
    /// <summary>
    /// Has no StartupUri: Navis.Main makes the main window and runs it.
    /// </summary>
    public partial class App : Application
    {
    }
}
