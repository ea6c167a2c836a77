/*
 * Builds an error-severity compatibility-check message with code 4 under module numbers 211 and
 * 54. Its three parameters are a name and two values.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class ParameterChanged : BaseMessage
  {
    public ParameterChanged(string name, object value, object changedValue)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 4;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // The order is name, then value, then changedValue, so the first value comes before the
      // changed one.
      this.AddParameter(name);
      this.AddParameter(value);
      this.AddParameter(changedValue);
    }
  }
}
