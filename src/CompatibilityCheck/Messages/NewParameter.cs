/*
 * Builds an error-severity compatibility-check message with code 5 under module numbers 211 and
 * 54. It carries a parameter name and that parameter's value.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class NewParameter : BaseMessage
  {
    public NewParameter(string name, object value)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 5;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // The name is added first and the value, of any type, second.
      this.AddParameter(name);
      this.AddParameter(value);
    }
  }
}
