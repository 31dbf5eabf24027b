using static Brasazo.Main.Script.ScriptDelegateHelper;

namespace Brasazo.Main.Delegate
{
    /// <summary>
    /// What an account-registration job's page scripts report to their host.
    /// </summary>
    public class AccountRegisterActions
    {
        public ShowProcessingMessageDelegate _ShowProcessingMessage;
        public ShowLogMessageDelegate _ShowLogMessage;
        public SubmitJobTaskDelegate _SubmitJobTask;
        public ActionContinueDelegate _ActionContinue;
        public ActionHaltDelegate _ActionHalt;
        public ManualConfirmDelegate _ManualConfirm;
    }
}
