using torneTec.Common.MessageHandler;

namespace torneTec.HostCoreServer.HWSystem.Messages
{
    /// <summary>
    /// An error with its text, as the checks report it.
    /// </summary>
    public class ErrorMessage : BaseMessage
    {
        public ErrorMessage(string text)
            : base(Severity.Error)
        {
            ModuleName = "SmartHil";
            Text = text;
            DialogFormat = DialogFormat.ShortMessageAndMessageBox;
        }
    }
}
