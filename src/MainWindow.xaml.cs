/*
 * Builds the ribbon main window. The constructor localises fixed labels, asks MEF for the plug-in
 * settings manager so that saved settings get loaded, and adds each ribbon menu control to its tab
 * in Index order. Full screen runs through one command object stored on the shared Commands
 * instance, which is also the DataContext, so bindings and ToggleFullScreenShortcutMessage reach
 * the same ToggleFullScreen. Key presses are turned into a shortcut string first; a registered
 * shortcut runs and the key is marked handled.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS
{
    /// <summary>
    /// The ribbon main window. It loads the saved plug-in options, places the exported menu
    /// controls, provides the full-screen command and hands key presses to the shortcuts.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The state and style from before full screen, set on entering it and restored on leaving
        /// it.
        /// </summary>
        private WindowState _normalState;
        private WindowStyle _normalStyle;

        public MainWindow()
        {
            InitializeComponent();
            MefManager mef = Singleton<MefManager>.Instance;
            // Creating the manager loads every plug-in's saved settings.
            mef.GetExportedValue<IPluginPropertiesManager>();

            optionsMenuItem.Header = TH.Localise("main_app_opt_mi");
            licenseManagerMenuItem.Header = TH.Localise("main_license_manager_mi");
            SailingTab.Header = TH.Localise("ribbon_tab_sailing");
            fullScreenButton.Label = TH.Localise("main_full_screen_button");

            // MenuType is a flags value, so a control flagged Ribbon and Separator also passes;
            // OrderBy is stable, so equal Index values keep export order.
            foreach (MenuControl menuControl in mef.GetExportedValues<MenuControl>()
                .Where(mc => (mc.Registration.MenuType & MenuControlType.Ribbon) != 0)
                .OrderBy(mc => mc.Registration.Index))
            {
                string path = menuControl.Registration.Path;
                // A null Path means the first tab. Otherwise Path must be the x:Name of a
                // RibbonTab: any other element fails the cast, and an unknown name makes FindName
                // return null, so the Add below throws.
                var tab = (RibbonTab)(path == null ? ribbon.Items[0] : FindName(path));
                tab.Items.Add(menuControl.Control);
            }

            Commands.Instance.FullScreenCommand = new FullScreenCommand(this);
            DataContext = Commands.Instance;
        }

        /// <summary>
        /// Borderless and maximised, then back as the window was.
        /// </summary>
        private void ToggleFullScreen()
        {
            // True means the window is about to enter full screen; any style other than None
            // counts as normal mode.
            bool fullScreen = WindowStyle != WindowStyle.None;
            if (fullScreen)
            {
                _normalState = WindowState;
                _normalStyle = WindowStyle;
                WindowStyle = WindowStyle.None;
                // Maximised again after the style change, so that the window covers the taskbar.
                WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = _normalStyle;
                WindowState = _normalState;
            }
            // The button offers the opposite action, so after entering full screen it shows the
            // normal-screen label.
            fullScreenButton.Label = TH.Localise(fullScreen ? "main_normal_screen_button" : "main_full_screen_button");
        }

        private void optionsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var optionWindow = new OptionWindow { Owner = this };
            // The options window is made here, not by MEF, so its imports are filled before it is
            // shown.
            Singleton<MefManager>.Instance.ComposeParts(optionWindow);
            optionWindow.ShowDialog();
        }

        private void licenseManagerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new LicenseManagerWindow { Owner = this }.ShowDialog();
        }

        private void nightButton_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so unchecked and indeterminate both give the system
            // window brush.
            Background = nightButton.IsChecked == true ? Brushes.Black : SystemColors.WindowBrush;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Lookup uses the key with the modifiers held, e.g. Ctrl+F5. A null result means no
            // shortcut, and the key goes on to the focused control.
            IShortcutMessage message = ShortcutProperties.Instance.GetShortcutMessage(KeyboardHook.KeysToString(e.Key));
            if (message != null)
            {
                message.Execute();
                e.Handled = true;
            }
        }

        private class FullScreenCommand : ICommand
        {
            private readonly MainWindow _window;

            public FullScreenCommand(MainWindow window)
            {
                _window = window;
            }

            /// <summary>
            /// CanExecute never changes, so the event is never raised and handlers are not kept.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _window.ToggleFullScreen();
            }
        }
    }

    /// <summary>
    /// The shortcut action that toggles full screen.
    /// </summary>
    [Export(typeof(IShortcutMessage))]
    public class ToggleFullScreenShortcutMessage : IShortcutMessage
    {
        public string Name
        {
            get { return TH.Localise("TOGGLE_FULL_SCREEN_LAYOUT_EVENT"); }
        }

        public void Execute()
        {
            // Goes through the command the main window's constructor stored, so it works only once
            // that window exists.
            Commands.Instance.FullScreenCommand.Execute(null);
        }
    }
}
