/*
 * Three WPF value converters turn a bound bool into the label, tooltip and icon path of a
 * day/night toggle button. In each one, true selects the day variant and anything else, including
 * null, selects the night variant. The label and tooltip come from localisation keys through
 * TH.Localise, and the image is returned as a relative icon path string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Localization;


namespace WELNEVEL.NAVIS
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class NightButtonLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that is not a bool makes this unboxing cast throw
                // InvalidCastException; the same holds in the two converters below.
                if ((bool) value)
                {
                    return TH.Localise("rbtn_day_l");
                }
            }
            return TH.Localise("rbtn_night_l");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported by any of the three, so they fit only bindings that
            // never write the target value back to the source.
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(string))]
    public class NightButtonToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if ((bool) value)
                {
                    return TH.Localise("ribbon_button_view_day");
                }
            }
            return TH.Localise("ribbon_button_view_night");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(string))]
    public class NightButtonImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if ((bool) value)
                {
                    return "icons/weather-clear.png";
                }
            }
            return "icons/weather-few-clouds-night.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
