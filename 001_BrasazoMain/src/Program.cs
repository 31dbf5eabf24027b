/*
 * Entry point that builds the WPF application, hooks two global exception handlers that log
 * through NLog and show a message box, applies the CEF settings and then runs the message loop.
 * The exit code is 0 after a normal shutdown and 110 when an exception escapes startup or the
 * loop.
 */
using CefSharp;
using CefSharp.Wpf;
using NLog;
using Brasazo.Main;
using System;
using System.Diagnostics;
using System.Windows;

namespace Brasazo.Main
{
    internal static class Program
    {
        static Logger log = LogManager.GetCurrentClassLogger();

        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                App app = new App();
                app.DispatcherUnhandledException += Application_DispatcherUnhandledException;
                // Runs before InitializeComponent and Run, so its settings are in place before any
                // XAML-defined objects are built.
                app.InitCefSetting();
                app.InitializeComponent();
                app.Run();
                return 0;

            }
            catch (Exception e)
            {
                log.Error(e, "app 异常");
            }

            return 110;

        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            log.Error("未处理的异常", e);
            System.Windows.MessageBox.Show(string.Format("错误详细:{0}", e.ExceptionObject), "UnhandledException");
        }

        private static void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            log.Error("未处理的异常", e);
            System.Windows.MessageBox.Show(string.Format("错误详细:{0}\n {1}", e.Exception.Message, e.Exception.StackTrace), "DispatcherUnhandledException");
        }
    }
}
