/*
 * Wires the start-up, exit and unhandled-exception handlers before loading the XAML. At start-up
 * it builds an InitializationSettings from the host's init parameters, keeps it in Settings, and
 * then makes a new Page the root visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SimpleViewer_SL.code;

namespace SimpleViewer_SL
{
    public partial class App : Application
    {
        // Stores the original initialization settings
        public InitializationSettings Settings { get; set; }

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        // Executes when the application is started
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Settings are filled in before the Page is created, so they are already in place when
            // the root visual exists.
            Settings = new InitializationSettings();
            Settings.LoadInitializationParams(e);

            this.RootVisual = new Page();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
        }
    }
}
