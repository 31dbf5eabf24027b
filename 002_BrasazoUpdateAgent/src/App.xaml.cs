using System.Windows;

namespace Brasazo.UpdateAgent
{
    /// <summary>
    /// The update agent's application; it opens MainWindow, which checks for updates.
    /// </summary>
    public partial class App : Application
    {
    }
}
