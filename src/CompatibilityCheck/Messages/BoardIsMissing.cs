/*
 * Builds an error-severity compatibility-check message with code 1 under module numbers 211 and
 * 54. It carries a board string and a slot string as its parameters.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class BoardIsMissing : BaseMessage
  {
    public BoardIsMissing(string Board, string Slot)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 1;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // Board is added before Slot, so the parameter list holds the board first.
      this.AddParameter(Board);
      this.AddParameter(Slot);
    }
  }
}
