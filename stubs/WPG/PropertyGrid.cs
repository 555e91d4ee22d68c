// Stand-in for the WPG property grid library, which can't be had: only the members the program calls.
using System.Windows.Forms.Integration;

namespace WPG
{
    /// <summary>
    /// The framework's Windows Forms PropertyGrid in WPF, editing Instance.
    /// </summary>
    public class PropertyGrid : WindowsFormsHost
    {
        private readonly System.Windows.Forms.PropertyGrid _grid = new System.Windows.Forms.PropertyGrid();

        public PropertyGrid()
        {
            Child = _grid;
        }

        public object Instance
        {
            get { return _grid.SelectedObject; }
            set { _grid.SelectedObject = value; }
        }
    }
}
