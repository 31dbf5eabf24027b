using CefSharp;
using System.Windows;

namespace Brasazo.Main
{
    /// <summary>
    /// The WPF application; Program starts it.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Starts CEF once, before any browser control is built.
        /// </summary>
        public void InitCefSetting()
        {
            CefSettings settings = new CefSettings();
            Cef.Initialize(settings);
        }
    }
}
