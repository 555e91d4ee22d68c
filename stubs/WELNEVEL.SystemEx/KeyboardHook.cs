// Stand-in for WELNEVEL.SystemEx, which can't be had: only the members the program calls.
using System.Collections.Generic;
using System.Windows.Input;

namespace WELNEVEL.SystemEx
{
    public static class KeyboardHook
    {
        /// <summary>
        /// The key with the modifiers held now, e.g. "Ctrl+Shift+F5".
        /// </summary>
        public static string KeysToString(Key key)
        {
            var parts = new List<string>();
            ModifierKeys modifiers = Keyboard.Modifiers;
            if ((modifiers & ModifierKeys.Control) != 0) parts.Add("Ctrl");
            if ((modifiers & ModifierKeys.Alt) != 0) parts.Add("Alt");
            if ((modifiers & ModifierKeys.Shift) != 0) parts.Add("Shift");
            if ((modifiers & ModifierKeys.Windows) != 0) parts.Add("Win");
            parts.Add(key.ToString());
            return string.Join("+", parts);
        }
    }
}
