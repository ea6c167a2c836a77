/*
 * Builds an error-severity compatibility-check message with code 3 under module numbers 211 and
 * 54. It carries a name string and a wiring object.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class WiringChanged : BaseMessage
  {
    public WiringChanged(string name, object wiring)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 3;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // The name is added before the wiring object.
      this.AddParameter(name);
      this.AddParameter(wiring);
    }
  }
}
