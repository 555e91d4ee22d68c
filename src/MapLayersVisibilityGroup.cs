/*
 * Registers a ribbon group under the SailingTab path at Index 2. GetRegistrationControl builds
 * that group with a large visibility icon and a header that is bound to a translated string rather
 * than set once as fixed text.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using WELNEVEL.Framework.Rawe.Core;
using System.Windows.Data;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;

namespace WELNEVEL.NAVIS
{    
    public class MapLayersVisibilityGroup : MenuControl
    {        
        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration()
            {
                Path = "SailingTab",
                Index = 2,
                MenuType = MenuControlType.Ribbon                
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {   
            var group = new System.Windows.Controls.Ribbon.RibbonGroup { 
                Name = this.GetType().Name,                
                LargeImageSource = new BitmapImage(new Uri("/icons/visibility_large.png", UriKind.RelativeOrAbsolute))
            };
            // The header is bound to Value of a TranslationData object for the key, so the text
            // comes through the binding from the translator tied to TH.
            group.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding("Value") { Source = new TranslationData("ribbon_group_visibility", typeof(TH)) });
            return group;
        }
    }    
}
