// Stand-in for the host framework (HWSystem.Frame): a module's position in a topology.
namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public class ModulePosition
    {
        public ModulePosition(uint system, uint rack, uint layer, uint board, uint slot, uint dsNumber, string moduleType, uint channel = 0)
        {
            System = system;
            Rack = rack;
            Layer = layer;
            Board = board;
            Slot = slot;
            DSNumber = dsNumber;
            ModuleType = moduleType;
            Channel = channel;
        }

        public uint System { get; }
        public uint Rack { get; }
        public uint Layer { get; }
        public uint Board { get; }
        public uint Slot { get; }
        public uint DSNumber { get; }
        public string ModuleType { get; }
        public uint Channel { get; }

        /// <summary>The system type the position belongs to.</summary>
        public virtual string Type => "Default";

        public override bool Equals(object obj)
        {
            return obj is ModulePosition other && other.System == System && other.Rack == Rack && other.Layer == Layer
                && other.Board == Board && other.Slot == Slot && other.DSNumber == DSNumber && other.Channel == Channel
                && other.ModuleType == ModuleType && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return (int)(Layer * 1000 + Slot * 10 + Channel) ^ (ModuleType ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}[{1},{2},{3},{4},{5},{6}] DS{7}", ModuleType, System, Rack, Layer, Board, Slot, Channel, DSNumber);
        }
    }
}
