/*
 * Defines an error-severity message for the CompatibilityCheck module with message code 10,
 * displayed as a short message and a message box.
 */
using torneTec.Common.MessageHandler;

namespace torneTec.HostCoreServer.HWSystem.Messages
{
    public class ApplicationRunningDuringWrite : BaseMessage
    {
        public ApplicationRunningDuringWrite()
            : base(Severity.Error)
        {
            ModuleName = "CompatibilityCheck";
            MainModuleNumber = 0xd3;
            SubModuleNumber = 0x36;
            MessageCode = 10;
            DialogFormat = DialogFormat.ShortMessageAndMessageBox;
        }
    }
}
