/*
 * Holds one splash window from ShowSplash until CloseSplash closes and forgets it; a second
 * CloseSplash, or one with no splash shown, does nothing.
 */
using System.Windows;

namespace WELNEVEL.NAVIS.SplashScreen
{
    public static class Splasher
    {
        private static Window _splash;

        public static void ShowSplash(Window splash)
        {
            _splash = splash;
            _splash.Show();
        }

        public static void CloseSplash()
        {
            if (_splash != null)
            {
                _splash.Close();
                _splash = null;
            }
        }
    }
}
