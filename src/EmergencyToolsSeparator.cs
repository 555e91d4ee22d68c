/*
 * Adds a separator to the menu system: GetRegistration says where it goes, at Index 9, and
 * GetRegistrationControl builds the WPF Separator with a 4-unit margin on every side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.NAVIS
{
    public class EmergencyToolsSeparator : MenuControl
    {
        #region Методы
        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration()
            {
                Index = 9,
                MenuType = MenuControlType.Separator | MenuControlType.Ribbon
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            return new Separator() { Margin = new Thickness(4d) };
        }
        #endregion
    }
}
