/*
 * Builds an error-severity compatibility-check message with code 9 under module numbers 211 and
 * 54. It takes its single pins parameter as an object rather than a string.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class ConnectionIdentical : BaseMessage
  {
    public ConnectionIdentical(object pins)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 9;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // Pins is passed on as the given object, without any conversion here.
      this.AddParameter(pins);
    }
  }
}
