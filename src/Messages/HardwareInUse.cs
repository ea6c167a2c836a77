/*
 * Defines an error-severity message for the CompatibilityCheck module with message code 11, shown
 * as a short message and a message box.
 */
using torneTec.Common.MessageHandler;

namespace torneTec.HostCoreServer.HWSystem.Messages
{
    public class HardwareInUse : BaseMessage
    {
        public HardwareInUse()
            : base(Severity.Error)
        {
            ModuleName = "CompatibilityCheck";
            MainModuleNumber = 0xd3;
            SubModuleNumber = 0x36;
            MessageCode = 11;
            DialogFormat = DialogFormat.ShortMessageAndMessageBox;
        }
    }
}
