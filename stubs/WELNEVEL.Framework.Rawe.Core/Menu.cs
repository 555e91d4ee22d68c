// Stand-in for WELNEVEL.Framework.Rawe.Core, which can't be had: only the members the program calls.
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace WELNEVEL.Framework.Rawe.Core
{
    [Flags]
    public enum MenuControlType
    {
        Ribbon = 1,
        Separator = 2
    }

    /// <summary>
    /// Where a menu control goes: the ribbon tab named by Path (none: the first tab), in Index order.
    /// </summary>
    public class MenuControlRegistration
    {
        public string Path { get; set; }

        public int Index { get; set; }

        public MenuControlType MenuType { get; set; }
    }

    /// <summary>
    /// A control that a plug-in adds to the main window's menu. Every subclass is a MEF part.
    /// </summary>
    [InheritedExport(typeof(MenuControl))]
    public abstract class MenuControl
    {
        private MenuControlRegistration _registration;
        private FrameworkElement _control;

        public MenuControlRegistration Registration
        {
            get { return _registration ?? (_registration = GetRegistration()); }
        }

        public FrameworkElement Control
        {
            get { return _control ?? (_control = GetRegistrationControl()); }
        }

        protected abstract MenuControlRegistration GetRegistration();

        protected abstract FrameworkElement GetRegistrationControl();
    }

    public interface IShortcutMessage
    {
        string Name { get; }

        void Execute();
    }
}
