// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
using System;
using System.Threading;
using System.Windows;

namespace Cvte.Windows
{
    /// <summary>
    /// An application that runs once per key: a second launch hands over to the running instance and exits.
    /// </summary>
    public class SingleInstanceApp : Application
    {
        private readonly Mutex _instanceMutex;
        private readonly EventWaitHandle _activateEvent;
        private readonly bool _isFirstInstance;

        public SingleInstanceApp(string key)
        {
            this._instanceMutex = new Mutex(true, key + "_Mutex", out this._isFirstInstance);
            this._activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, key + "_Activate");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            if (!this._isFirstInstance)
            {
                // The running instance shows its window; this one opens none and exits.
                this._activateEvent.Set();
                this.StartupUri = null;
                this.Shutdown();
                return;
            }

            ThreadPool.RegisterWaitForSingleObject(this._activateEvent,
                (state, timedOut) => this.Dispatcher.BeginInvoke(new Action(this.ActivateMainWindow)),
                null, Timeout.Infinite, false);
            base.OnStartup(e);
        }

        private void ActivateMainWindow()
        {
            var window = this.MainWindow;
            if (window == null)
                return;

            window.Show();
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }
}
