// Stand-in for the host framework (HWSystem.Frame): the attributes by which the host finds a plug-in's parts.
using System;

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public abstract class NamedAttribute : Attribute
    {
        protected NamedAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLoaderAttribute : NamedAttribute
    {
        public PluginLoaderAttribute(string name) : base(name) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareAccessAttribute : NamedAttribute
    {
        public HardwareAccessAttribute(string name) : base(name) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HWLibAttribute : NamedAttribute
    {
        public HWLibAttribute(string name) : base(name) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModulePositionCompareAttribute : Attribute
    {
        public string System { get; set; }
        public string Context { get; set; }
    }
}

namespace torneTec.HostCoreServer.HWSystem.Serialization
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SerializerAttribute : Frame.NamedAttribute
    {
        public SerializerAttribute(string name) : base(name) { }
    }
}

namespace torneTec.HostCoreServer.AssemblyLoad
{
    /// <summary>Marks a property that the host fills before it runs a task.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : HWSystem.Frame.NamedAttribute
    {
        public ParameterAttribute(string name) : base(name) { }
    }
}

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    using System.Collections.Generic;

    /// <summary>A hardware library: the hardware objects a topology can be built from.</summary>
    public interface IHWLib
    {
        IHWLib this[string index] { get; }
        IList<IHardwareObject> GetAllElements();
        IList<IHardwareObject> GetObjectByDsNumber(uint dsNumber);
    }
}
