/*
 * Holds the keyboard-shortcut settings for the exported IShortcutMessage commands. The Shortcuts
 * property turns text lines of the form "shortcut;name" into a lookup dictionary and into one
 * ShortcutMap row per command, and the settings control edits those rows. GetShortcutMessage reads
 * the dictionary, which only the Shortcuts setter fills. GetShortcut reads the rows, so it sees
 * edits at once.
 */
namespace WELNEVEL.NAVIS
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Controls;
    using WELNEVEL.Framework.Rawe.Core;
    using WELNEVEL.SystemEx;
    using System.Collections.ObjectModel;

    [Export]
    public class ShortcutProperties : APluginProperties<ShortcutProperties>
    {
        /// <summary>
        /// Every exported command, in export order; it also sets the row order in _shortcutMaps.
        /// </summary>
        private List<IShortcutMessage> _shortcutMessages = null;

        #region Cache table keyboard shortcut - action
        private Dictionary<string, IShortcutMessage> _dictionary = new Dictionary<string, IShortcutMessage>();
        #endregion

        private UserControl _control = new ShortcutPropertiesUI();

        private ObservableCollection<ShortcutMap> _shortcutMaps = new ObservableCollection<ShortcutMap>();

        public ShortcutProperties()
        {            
            // This must run before the Shortcuts setter, because the setter finds commands by name
            // in this list.
            this._shortcutMessages = Singleton<MefManager>.Instance.GetExportedValues<IShortcutMessage>().ToList();
            this.Shortcuts = Properties.Settings.Default.DefaultShortcuts;
            this._control.DataContext = this._shortcutMaps;
        }

        public string Shortcuts
        {
            get
            {
                var shortcutsText = "";
                foreach (var sm in this._shortcutMaps)
                {
                    if (!string.IsNullOrWhiteSpace(sm.Shortcut) && sm.Message != null)
                    {
                        // A row with shortcut "A" and a command named "B" adds "A;B\n". Rows with
                        // a blank shortcut are left out.
                        shortcutsText += string.Format("{0};{1}\n", sm.Shortcut, sm.Message.Name);
                    }
                }

                return shortcutsText;
            }

            set
            {
                this._dictionary.Clear();
                // A null value re-applies the text built from the current rows, read before those
                // rows are rebuilt below.
                if (value == null) value = this.Shortcuts;
                // Splitting on both '\n' and '\r' and dropping empty entries handles LF and CRLF
                // line breaks alike.
                foreach (string s in value.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The limit of 2 splits only at the first ';', so "A;B;C" gives shortcut "A"
                    // and name "B;C".
                    var items = s.Trim().Split(new[] { ';' }, 2);
                    if (items.Length != 2)
                    {
                        // If this is thrown, _dictionary is already cleared and may be partly
                        // refilled, while _shortcutMaps still holds the earlier rows.
                        throw new FormatException("Shortcut record must have two parts: " + s);
                    }

                    var sm = this._shortcutMessages.Find(sm1 => sm1.Name == items[1]);
                    // Blank shortcuts and unknown command names are skipped. A shortcut that
                    // appears twice makes Dictionary.Add throw ArgumentException.
                    if (!string.IsNullOrWhiteSpace(items[0]) && sm != null)
                    {
                        this._dictionary.Add(items[0], sm);
                    }
                }

                this._shortcutMaps.Clear();
                this._shortcutMessages.ForEach(sm => this._shortcutMaps.Add(new ShortcutMap() { Message = sm }));
                // If two shortcuts name the same command, both stay in _dictionary, but the row
                // keeps whichever one is assigned last.
                foreach (string sc in this._dictionary.Keys)
                {
                    var sm = this._shortcutMaps.FirstOrDefault(smsg => smsg.Message.Name == this._dictionary[sc].Name);
                    if (sm != null)
                    {
                        sm.Shortcut = sc;
                    }
                }                
            }
        }
        
        public override IPluginInfo GetPluginInfo()
        {
            return null;
        }

        public override UserControl GetControl()
        {
            return this._control;
        }

        /// <summary>
        /// Defaults to true. While false, both lookup methods return null.
        /// </summary>
        private bool _isEnabled = true;
        public void SetEnabled(bool value)
        {
            this._isEnabled = value;
        }

        public class ShortcutMap
        {
            public string Shortcut { get; set; }

            public IShortcutMessage Message { get; set; }
        }

        /// <summary>
        /// Возвращает команду по ассоциированной комбинации,
        /// или null если комбинация не найдена.
        /// </summary>
        /// <param name="keys">Комбинация для поиска.</param>
        /// <returns>Команда, связанная с комбинацией keys.</returns>
        public IShortcutMessage GetShortcutMessage(string keys)
        {
            // Only Shortcuts assignments fill _dictionary, so shortcuts edited in the control are
            // not seen here until Shortcuts is set again.
            if (this._isEnabled)
            {
                IShortcutMessage result;
                if (this._dictionary.TryGetValue(keys, out result))
                {
                    return result;
                }
            }

            return null;
        }

        public string GetShortcut(IShortcutMessage message)
        {
            ShortcutMap result = null;
            if (this._isEnabled)
            {
                // Matches by command name. The result is null when disabled, when no row matches,
                // or when the row has no shortcut.
                result = this._shortcutMaps.FirstOrDefault(sm => sm.Message.Name == message.Name);
            }

            return (result == null) ? null : result.Shortcut;
        }
    }
}
