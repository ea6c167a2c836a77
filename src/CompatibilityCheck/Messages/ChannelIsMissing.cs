/*
 * Builds an error-severity compatibility-check message with code 2 under module numbers 211 and
 * 54. It carries one channel string as its only parameter.
 */
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages
{
  public class ChannelIsMissing : BaseMessage
  {
    public ChannelIsMissing(string channel)
      : base(torneTec.Common.MessageHandler.Severity.Error)
    {

      this.ModuleName = "CompatibilityCheck";

      this.MainModuleNumber = 211;
      this.SubModuleNumber = 54;
      this.MessageCode = 2;
      this.DialogFormat = DialogFormat.MsgCode | DialogFormat.Description | DialogFormat.NewLinesMedium;

      // The channel text is the single parameter of this message.
      this.AddParameter(channel);
    }
  }
}
