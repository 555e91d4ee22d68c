/*
 * Runs the options dialog, which lets the user edit plugin property sets and then apply or discard
 * the edits. Once composition injects the properties manager, each property set that is shown gets
 * a list entry, and that entry's Tag holds the original set together with a clone of it. Selecting
 * an entry puts an editor for the clone into the panel. OK copies every clone back into its
 * original, saves through the manager and closes the window. Cancel closes without copying, so the
 * edits are dropped. Shortcuts are turned off while the window is open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO.Packaging;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;

namespace WELNEVEL.NAVIS
{
    using Framework.Rawe.Core;
    using NLog;
    using WELNEVEL.SystemEx.Localization;

    /// <summary>
    /// Interaction logic for OptionWindow.xaml
    /// </summary>
    public partial class OptionWindow : Window, Commons.IOptionsWindow, IPartImportsSatisfiedNotification
    {
        [Import]
        private IPluginPropertiesManager _pluginPropertiesManager = null;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Pairs a live property set with the clone that the editors change, so the original is
        /// only touched when OK is clicked.
        /// </summary>
        private class OptionTransaction
        {
            public IPluginProperties Original { get; set; }
            public IPluginProperties Copy { get; set; }
        }

        public OptionWindow()
        {
            InitializeComponent();
        }

        #region IPartImportsSatisfiedNotification implementation
        public void OnImportsSatisfied()
        {
            try
            {
                pluginList.Items.Clear();

                var plugins = _pluginPropertiesManager.PluginProperties;

                // A property set is listed if any of its public properties has no
                // BrowsableAttribute or has one whose Browsable is true. For example, a type whose
                // only properties are all marked Browsable(false) is skipped, unless it is
                // ShortcutProperties or GeneralProperties.
                plugins.ForEach(p =>
                    {
                        // only plugins with browsable properties.
                        var props = p.GetType().GetProperties();
                        bool propsLeft = false;
                        foreach (var pr in props)
                        {
                            // With false, only attributes declared on the property itself are
                            // read, not inherited ones.
                            var pAttrs = pr.GetCustomAttributes(typeof(BrowsableAttribute), false);

                            if (pAttrs != null && pAttrs.Length > 0)
                            {
                                if ((pAttrs[0] as BrowsableAttribute).Browsable)
                                {
                                    propsLeft = true;
                                    break;
                                }
                            }
                            else
                            {
                                propsLeft = true;
                                break;
                            }
                        }

                        // shortcut plugin has always left replaceable shortcuts
                        if (propsLeft || 
                            typeof(ShortcutProperties).Equals(p.GetType()) ||
                            typeof(Commons.GeneralProperties).Equals(p.GetType()))
                        {
                            // This title is kept when there is no plugin info and the type is
                            // neither of the two special types below.
                            string title = "<None>";

                            if (p.GetPluginInfo() != null)
                            {
                                title = p.GetPluginInfo().Title;
                            }
                            else
                            {
                                // Special solutions for specific properties
                                if (typeof(Commons.GeneralProperties).Equals(p.GetType()))
                                {
                                    title = ATranslator<TH>.Localise("opt_general_title");
                                }
                                else if (typeof(ShortcutProperties).Equals(p.GetType()))
                                {
                                    title = ATranslator<TH>.Localise("opt_shortcuts_title");
                                }
                            }

                            // The clone is made once, when the list is built, so edits on it carry
                            // over between selections until OK or Cancel.
                            pluginList.Items.Add(new TextBlock()
                            {
                                Text = title,
                                Tag = new OptionTransaction()
                                {
                                    Original = p,
                                    Copy = (IPluginProperties)p.Clone()
                                }
                            });
                        }
                    }
                );

            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so a failure while building the list is
                // not hidden.
                logger.ErrorException(null, ex);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// The setter changes both buttons together, so the getter reads only the Cancel button.
        /// </summary>
        public bool IsOkCancelEnabled
        {
            set
            {
                this.cancelButton.IsEnabled = value;
                this.okButton.IsEnabled = value;
            }
            get
            {
                return this.cancelButton.IsEnabled;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Info(string.Empty);
            // Disable shortcuts when options window open.
            ShortcutProperties.Instance.SetEnabled(false);

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // While OK and Cancel are disabled the window refuses to close and shortcuts stay
            // off.
            e.Cancel = !IsOkCancelEnabled;
            logger.Info(string.Empty);
            // Enable shortcuts when options window closed.
            if (!e.Cancel) ShortcutProperties.Instance.SetEnabled(true);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Options close click");
            this.Close();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Options OK click");
            // update settings
            foreach (TextBlock item in pluginList.Items)
            { 
                // Entries without an OptionTransaction are skipped. Every entry added above has
                // one.
                if (item.Tag != null && item.Tag is OptionTransaction)
                {
                    OptionTransaction tr = item.Tag as OptionTransaction;
                    // Update takes the edited clone's values into the original. All entries are
                    // updated before the single Save below, so the saved state includes every
                    // edit.
                    tr.Original.Update(tr.Copy);
                }
            }

            _pluginPropertiesManager.Save();
            this.Close();
        }

        private void pluginList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the panel first keeps only the selected entry's editor on screen.
            pluginPropertiesPanel.Children.Clear();

            if (pluginList.SelectedItem == null ||
                !(pluginList.SelectedItem is TextBlock))
            {
            }
            else
            {
                // This cast relies on every TextBlock in the list carrying an OptionTransaction,
                // as OnImportsSatisfied sets up.
                var item = (OptionTransaction)(pluginList.SelectedItem as TextBlock).Tag;

                if (item.Copy.GetControl() != null)
                {
                    pluginPropertiesPanel.Children.Add(item.Copy.GetControl());
                }
                else
                {
                    // When a property set supplies no control of its own, the shared default grid
                    // is reused and pointed at the clone.
                    pluginPropertiesPanel.Children.Add(defaultPropertyGrid);
                    this.defaultPropertyGrid.Instance = item.Copy;
                }
            }
        }
    }
}
