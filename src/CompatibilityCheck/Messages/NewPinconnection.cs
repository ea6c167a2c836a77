/*
 * Builds an error-severity compatibility-check message with code 7 under module numbers 211 and
 * 54. It has the same signal and pins parameters as code 8.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class NewPinconnection : BaseMessage
  {
    public NewPinconnection(string signal, string pins)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {
        
      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 7;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // The signal is added before the pins, matching the order used for code 8.
      this.AddParameter(signal);
      this.AddParameter(pins);
    }
  }
}
