using static Brasazo.Main.Script.ScriptDelegateHelper;

namespace Brasazo.Main.Delegate
{
    /// <summary>
    /// What the toolbox's page scripts ask of the browser tab that hosts the toolbox.
    /// </summary>
    public class ToolboxActions
    {
        public NewTabDelegate _NewTab;
        public CloseToolboxDelegate _CloseToolbox;
        public GetWebsiteInfo _GetWebsiteInfo;
        public GetMainUrl _GetMainUrl;
    }
}
