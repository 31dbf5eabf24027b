/*
 * Hosts the browser window. The constructor finds the script collection next to the running
 * assembly and loads it into the editor. Toolbar handlers drive the embedded Chromium control. The
 * side panel either saves the collection back to the same path or runs a snippet in the page. Root
 * is set once in the constructor and reused when saving, so reading and writing always use the
 * same file.
 */
using CefSharp.Wpf;
using CefSharp;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Brasazo.Core;
using System.Windows.Input;
using System.Windows.Forms;

namespace Brasazo.Main
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Starts with a backslash so it can be appended directly to Root, which has no trailing
        /// separator.
        /// </summary>
        private string ScriptFile = @"\profiles\script.txt";
        private string Root = "";

        public MainWindow()
        {

            this.InitializeComponent();

            // Cuts the assembly file name after the last backslash, so a location ending in
            // \bin\Brasazo.exe gives \bin and the script path becomes \bin\profiles\script.txt.
            Root = Assembly.GetExecutingAssembly().Location;
            Root = Root.Substring(0, Root.LastIndexOf('\\'));

            // Any exception from reading, such as a missing file, propagates out of the
            // constructor.
            TextScripts.Text = File.ReadAllText(Root+ScriptFile, Encoding.UTF8);

        }


        private void ButtonGo_OnClick(object sender, RoutedEventArgs e) {
            this.webBrowser.Address = TextBoxUrl.Text;
        }

        private void TextBoxUrl_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter )
            {
                this.webBrowser.Address = TextBoxUrl.Text;
            }


        }

        private void ButtonRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            this.webBrowser.Reload();
        }

        private void ButtonGoBack_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.webBrowser.CanGoBack)
            {
                this.webBrowser.Back();
            }
        }

        private void ButtonGoForward_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.webBrowser.CanGoForward)
            {
                this.webBrowser.Forward();
            }
        }

        private void WebBrowser_OnLoaded(object sender, RoutedEventArgs e) {
            this.webBrowser.Address = "https://baijiahao.baidu.com";
        }

        /*chromium*/
        private void ButtonF12_OnClick(object sender, RoutedEventArgs e)
        {
          this.webBrowser.ShowDevTools();
           
        }


        private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
        {
            string text = TextScripts.Text;
            File.WriteAllText(Root + ScriptFile, text, Encoding.UTF8);
        }

        private void ButtonExecute_OnClick(object sender, RoutedEventArgs e)
        {
            string text = TextScript.Text;
            // A non-empty selection in the collection wins over the snippet box and overwrites it,
            // so the box always shows the code that is run.
            if (TextScripts.SelectionLength > 0)
            {
                text = TextScripts.SelectedText;
                TextScript.Text = text;
            }

            if (this.webBrowser.IsLoaded)
            {
                // Fire-and-forget: no return value or page error reaches the log.
                this.webBrowser.ExecuteScriptAsync(TextScript.Text);
            }
            else
            {
                this.log("error:页面加载中！");
            }

         

        }

        private void log(string text)
        {
            // Each entry is prefixed with a newline, so the first message follows an empty line,
            // and the text is never trimmed.
            this.TextResult.Text += "\n" + text;
        }

      
       
    }
}
