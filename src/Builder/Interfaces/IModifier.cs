using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Builder.Interfaces
{
    /// <summary>
    /// Changes a hardware object after it was put into a topology that is being edited.
    /// </summary>
    public interface IModifier
    {
        void Modify(IHardwareObject hwObject);
    }
}
