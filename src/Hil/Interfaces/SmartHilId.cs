using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Interfaces
{
    /// <summary>
    /// Module position of a SmartHil system; the rack and unit it belongs to are named by their ids,
    /// which are renamed in place and take no part in the position's equality.
    /// </summary>
    public class SmartHilId : ModulePosition
    {
        public SmartHilId(uint system, uint rack, uint layer, uint board, uint slot, uint dsNumber, string moduleType, uint channel)
            : this(system, rack, layer, board, slot, dsNumber, moduleType, channel, 0)
        {
        }

        public SmartHilId(uint system, uint rack, uint layer, uint board, uint slot, uint dsNumber, string moduleType, uint channel, uint router)
            : base(system, rack, layer, board, slot, dsNumber, moduleType, channel)
        {
            Router = router;
        }

        public string RackId { get; set; }

        public string UnitId { get; set; }

        /// <summary>
        /// Layer of the unit whose router connects this unit; 0 when none does.
        /// </summary>
        public uint Router { get; set; }

        public override string Type
        {
            get { return "SmartHil"; }
        }

        public override string ToString()
        {
            return string.Format("{0} Rack '{1}' Unit '{2}' Router {3}", base.ToString(), RackId, UnitId, Router);
        }
    }
}
