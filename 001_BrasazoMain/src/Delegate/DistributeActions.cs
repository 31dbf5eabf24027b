using static Brasazo.Main.Script.ScriptDelegateHelper;

namespace Brasazo.Main.Delegate
{
    /// <summary>
    /// What a publishing job's browser and page scripts report to the window that hosts them.
    /// </summary>
    public class DistributeActions
    {
        public UpdateTitleDelegate _UpdateTitle;
        public ShowLogMessageDelegate _ShowLogMessage;
        public ShowNotificationDelegate _ShowNotification;
        public SubmitJobTaskDelegate _CommitJobTask;
        public SubmitJobTaskDelegate _SubmitJobTask;
        public ActionContinueDelegate _ActionContinue;
    }
}
