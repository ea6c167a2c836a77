namespace torneTec.HostCoreServer.HWSystem.Hil.Checks
{
  using System.Collections.Generic;
  using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
  using torneTec.HostCoreServer.HWSystem.Frame;
  using torneTec.HostCoreServer.HWSystem.Messages;

  /// <summary>
  /// A check which determines if the hardware function access required for write is available (no application is running and hardware access is not locked)
  /// </summary>
  public class HardwareAccessibleCheck : IValidator
  {
    private readonly HardwareAccess hardwareAccess;

    public HardwareAccessibleCheck(HardwareAccess hardwareAccess)
    {
      this.hardwareAccess = hardwareAccess;
    }

    public ValidationResult Check(IEnumerable<Change> parameters)
    {
      // Without a device handle there is no hardware to write to, so the check passes.
      if (hardwareAccess.DeviceHandle == null)
      {
        return new ValidationResult(true);
      }

      ValidationResult switchResult = new ValidationResult(true);

      if (hardwareAccess.IsDeviceLocked())
        switchResult = new ValidationResult(false, new HardwareInUse());
      // This is tested after the lock, so when both conditions hold the application-running
      // message is the one reported.
      if (hardwareAccess.IsApplicationRunning())
        switchResult = new ValidationResult(false, new ApplicationRunningDuringWrite());

      return switchResult;
    }
  }
}
