/*
 * Hosts the WPF app for one startup mode: on startup it shows the window that
 * MessageWindow.GetInstance returns for that mode, and on exit it pops and disposes shared
 * disposables until none remain, then runs base exit handling.
 */
using System.Reactive.Disposables;
using System.Windows;

namespace FendeNo
{
    class App : Application
    {
        private readonly string _commandLineArg;

        public App(string arg)
        {
            _commandLineArg = arg;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Views.MessageWindow.GetInstance(_commandLineArg).Show();

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            while (Common.SharedProperties.Disposables.Count > 0)
            {
                Common.SharedProperties.Disposables.Pop().Dispose();
            }

            base.OnExit(e);
        }
    }
}
