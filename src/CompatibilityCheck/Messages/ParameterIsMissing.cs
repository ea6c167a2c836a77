/*
 * Builds an error-severity compatibility-check message with code 6 under module numbers 211 and
 * 54. Both its name and its value are taken as objects.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class ParameterIsMissing : BaseMessage
  {
    public ParameterIsMissing(object name, object value)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 6;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // Unlike NewParameter, the name here is an object, and it is added before the value.
      this.AddParameter(name);
      this.AddParameter(value);
    }
  }
}
