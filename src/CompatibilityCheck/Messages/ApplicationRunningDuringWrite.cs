/*
 * Defines a compatibility-check message of warning severity that carries no parameters. It uses
 * module numbers 211 and 54 with message code 10.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class ApplicationRunningDuringWrite : BaseMessage
  {
    public ApplicationRunningDuringWrite() : base(Common.MessageHandler.Severity.Warning)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      // Code 10 is the only warning among the codes 1 to 10 used by these message classes.
      this.MessageCode = 10;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

    }
  }
}
