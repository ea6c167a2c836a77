// Stand-in for the HIL device and its access library (HardwareDeviceAccess). The device is a plain
// XML file: <DEVICE LOCKED="false"> with <APPLICATION NAME=".." STATE="Running|Stopped"/> entries and
// one <INVENTORY> element. A parameter address such as INVENTORY/UNIT[1]/UNITNAME is found as
// INVENTORY/UNIT[@INDEX='1']/UNITNAME/VALUE. Values written in a session reach the file when their
// commit address is applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace torneTec.HostCoreServer.HardwareDeviceAccess
{
    public enum HimAccessRestrictionLevelCn
    {
        None,
        DefaultNames
    }

    public enum ApplicationState
    {
        Stopped,
        Running
    }

    public class InventoryEventArgs : EventArgs
    {
    }

    public class ApplicationInformation
    {
        public ApplicationInformation(string name, ApplicationState state)
        {
            Name = name;
            State = state;
        }

        public string Name { get; }
        public ApplicationState State { get; }
    }

    public interface IInventorySession : IDisposable
    {
    }

    public interface IHimAccessRestrictionHandle : IDisposable
    {
        bool SetLevel(HimAccessRestrictionLevelCn level);
    }

    public interface IInventoryControl
    {
        event EventHandler<InventoryEventArgs> OnInventoryStatusChanged;
        IInventorySession CreateSession();
        XmlDocument ReadMemory();
        object ReadParameterValue(string address);
        void WriteParameterValue(IInventorySession session, IHimAccessRestrictionHandle restriction, string address, object value);
        void ApplyParameter(IInventorySession session, IHimAccessRestrictionHandle restriction, string commitAddress);
    }

    public interface IApplicationControl
    {
        IEnumerable<int> GetAll();
        ApplicationInformation GetInformation(int applicationId);
    }

    public interface IHimDeviceHandle
    {
        event EventHandler OnSystemInaccessible;
        IInventoryControl InventoryControl { get; }
        IApplicationControl ApplicationControl { get; }
        object Device { get; set; }
        IHimAccessRestrictionHandle CreateAccessRestrictionHandle();
    }

    public class DeviceHandle : IHimDeviceHandle, IInventoryControl, IApplicationControl
    {
        private readonly string file;
        private readonly XmlDocument device = new XmlDocument();

        public DeviceHandle(string file)
        {
            this.file = file;
            device.Load(file);
        }

        public event EventHandler OnSystemInaccessible;
        public event EventHandler<InventoryEventArgs> OnInventoryStatusChanged;

        public IInventoryControl InventoryControl => this;
        public IApplicationControl ApplicationControl => this;
        public object Device { get; set; }

        private bool Locked => device.DocumentElement.GetAttribute("LOCKED") == "true";

        public IHimAccessRestrictionHandle CreateAccessRestrictionHandle() => new Restriction(this);

        public IInventorySession CreateSession() => new Session();

        public XmlDocument ReadMemory()
        {
            var memory = new XmlDocument();
            memory.AppendChild(memory.ImportNode(device.DocumentElement["INVENTORY"], true));
            return memory;
        }

        /// <summary>The committed value, of the parameter's data type.</summary>
        public object ReadParameterValue(string address)
        {
            var value = Find(address);
            Type type;
            if (value == null || !DataTypes.TryGetValue(((XmlElement)value.ParentNode).GetAttribute("TYPE"), out type))
            {
                return value?.InnerText;
            }
            return Convert.ChangeType(value.InnerText, type, CultureInfo.InvariantCulture);
        }

        private static readonly Dictionary<string, Type> DataTypes = new Dictionary<string, Type>
        {
            { "Int8", typeof(sbyte) }, { "Int16", typeof(short) }, { "Int32", typeof(int) }, { "UInt8", typeof(byte) },
            { "UInt16", typeof(ushort) }, { "UInt32", typeof(uint) }, { "Long64", typeof(long) }, { "ULong64", typeof(ulong) },
            { "Float32", typeof(float) }, { "Float64", typeof(double) }
        };

        public void WriteParameterValue(IInventorySession session, IHimAccessRestrictionHandle restriction, string address, object value)
        {
            Check(restriction);
            if (Find(address) == null)
            {
                throw new ArgumentException("Unknown parameter " + address);
            }
            ((Session)session).Pending[address] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Commits the session's values below the commit address and saves the device file.</summary>
        public void ApplyParameter(IInventorySession session, IHimAccessRestrictionHandle restriction, string commitAddress)
        {
            Check(restriction);
            var pending = ((Session)session).Pending;
            foreach (var write in pending.Where(w => w.Key.StartsWith(commitAddress, StringComparison.Ordinal)).ToList())
            {
                Find(write.Key).InnerText = write.Value;
                pending.Remove(write.Key);
            }
            device.Save(file);
        }

        public IEnumerable<int> GetAll() => Enumerable.Range(0, Applications.Count);

        public ApplicationInformation GetInformation(int applicationId)
        {
            var application = Applications[applicationId];
            return new ApplicationInformation(application.GetAttribute("NAME"),
                (ApplicationState)Enum.Parse(typeof(ApplicationState), application.GetAttribute("STATE")));
        }

        /// <summary>The device reports the inventory of another device file as its new inventory.</summary>
        public void ChangeInventory(string newFile)
        {
            var other = new XmlDocument();
            other.Load(newFile);
            device.DocumentElement.ReplaceChild(device.ImportNode(other.DocumentElement["INVENTORY"], true), device.DocumentElement["INVENTORY"]);
            device.Save(file);
            OnInventoryStatusChanged?.Invoke(this, new InventoryEventArgs());
        }

        /// <summary>The device can no longer be reached.</summary>
        public void BecomeInaccessible()
        {
            OnSystemInaccessible?.Invoke(this, EventArgs.Empty);
        }

        private List<XmlElement> Applications => device.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "APPLICATION").ToList();

        private XmlNode Find(string address)
        {
            return device.DocumentElement.SelectSingleNode(address.Replace("[", "[@INDEX='").Replace("]", "']") + "/VALUE");
        }

        private static void Check(IHimAccessRestrictionHandle restriction)
        {
            if (((Restriction)restriction).Level != HimAccessRestrictionLevelCn.DefaultNames)
            {
                throw new InvalidOperationException("The access level DefaultNames is not held");
            }
        }

        private class Session : IInventorySession
        {
            public Dictionary<string, string> Pending { get; } = new Dictionary<string, string>();

            public void Dispose()
            {
            }
        }

        private class Restriction : IHimAccessRestrictionHandle
        {
            private readonly DeviceHandle device;

            public Restriction(DeviceHandle device)
            {
                this.device = device;
            }

            public HimAccessRestrictionLevelCn Level { get; private set; }

            public bool SetLevel(HimAccessRestrictionLevelCn level)
            {
                if (device.Locked)
                {
                    return false;
                }
                Level = level;
                return true;
            }

            public void Dispose()
            {
                Level = HimAccessRestrictionLevelCn.None;
            }
        }
    }
}
