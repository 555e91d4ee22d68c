/*
 * Exposes two bindable ICommand slots on a class derived from Singleton<Commands>; each setter
 * stores the command and then raises PropertyChanged with a lambda naming the property, so
 * bindings pick up commands assigned after the view has loaded.
 */
using System.ComponentModel;
using System.Windows.Input;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS
{
    public class Commands : Singleton<Commands>, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Commands

        public ICommand FullScreenCommand
        {
            get { return _fullScreenCommand; }
            // Only code in this assembly may assign the full-screen command, while the show-menu
            // setter below is public.
            internal set
            {
                _fullScreenCommand = value;
                PropertyChanged.Raise(
                    () => FullScreenCommand);
            }
        }

        public ICommand ShowMenuCommand
        {
            get { return _showMenuCommand; }
            set
            {
                _showMenuCommand = value;
                PropertyChanged.Raise(() => ShowMenuCommand);
            }
        }

        #endregion

        #region Private fields

        private ICommand _fullScreenCommand = null;

        private ICommand _showMenuCommand = null;


        #endregion
    }


}
