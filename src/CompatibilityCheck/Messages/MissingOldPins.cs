/*
 * Builds an error-severity compatibility-check message with code 8 under module numbers 211 and
 * 54. It carries a signal and a pins string as parameters.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class MissingOldPins : BaseMessage
  {
    public MissingOldPins(string signal, string pins)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 8;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // The signal is added before the pins, so they appear in that order.
      this.AddParameter(signal);
      this.AddParameter(pins);
    }
  }
}
