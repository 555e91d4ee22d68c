using System;
using System.ComponentModel;
using System.Windows.Threading;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.SplashScreen
{
    /// <summary>
    /// Receives the start-up messages and progress that the splash screen shows. Each one is drawn
    /// at once, because start-up runs before any dispatcher loop does.
    /// </summary>
    public class SplashScreenMessageListener : Singleton<SplashScreenMessageListener>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Message { get; private set; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double Progress { get; private set; }

        public void ReceiveMessage(string message)
        {
            Message = message;
            PropertyChanged.Raise(() => Message);
            Render();
        }

        public void ReceiveProgress(double progress)
        {
            Progress = progress;
            PropertyChanged.Raise(() => Progress);
            Render();
        }

        private static void Render()
        {
            // Runs the dispatcher's queue down to Background priority, layout and rendering included.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
