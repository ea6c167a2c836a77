namespace torneTec.HostCoreServer.HWSystem.Hil.HWLib
{
  using torneTec.HostCoreServer.HWSystem.Builder.Interfaces;
  using torneTec.HostCoreServer.HWSystem.Frame;

  /// <summary>
  /// This modifier copies the position slot to the [Channel Number]-Property
  /// </summary>
  public class AngleChannelModifier : IModifier
  {
    /// <summary>
    /// The property must already exist on the object, because GetValue is used rather than
    /// TryGetValue.
    /// </summary>
    private const string CHANNEL_NUMBER = "CHANNEL_NUMBER";

    public void Modify(IHardwareObject hwObject)
    {
      // [Channel Number] = slot
      hwObject.Properties.GetValue(CHANNEL_NUMBER).SetValue(hwObject.ModulePosition.Slot);
    }
  }
}
