/*
 * Builds a tree of hardware differences. Each node holds a name, a DS number, a missing flag,
 * inherited parameter differences and a list of child diffs. CreateBoardDiff and
 * CreateHWObjectDiff make a child, add it to this node's list and return it, so callers fill the
 * tree top-down while they traverse. HasDifference recurses through the children, and Children and
 * ToString report only the children that have a difference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs
{
    public class HardwareObjectDiff : ParameterDiff, IHardwareObjectDiff
    {
        private readonly List<HardwareObjectDiff> diffs = new List<HardwareObjectDiff>();

        private readonly string name;

        private bool missing;

        public HardwareObjectDiff(string name, string dsNumber)
        {
            this.name = name;
            this.dsNumber = dsNumber;
        }

        public IBoardDiff CreateBoardDiff(IIONode board)
        {
            var smartHilId = board.ModulePosition as SmartHilId;
            // Rack and unit ids stay empty unless the board's position is a SmartHilId;
            // reassigning works because both anonymous initializers have the same property names
            // and types.
            var ids = new { RackId = "", UnitId = "" };
            if (smartHilId != null)
            {
                ids = new { RackId = smartHilId.RackId, UnitId = smartHilId.UnitId };
            }

            // The Info\Name property value is preferred as the display name; the board's own Name
            // is used only when that property is absent.
            var nameValue = board.Properties.Get("Info\\Name");
            string displayName;
            if (nameValue != null)
            {
                displayName = (string) nameValue.Value;
            }
            else
            {
                displayName = board.Name;
            }

            // Slot and DS number come from the board's module position, and the DS number is
            // stored in its string form.
            return CreateBoardDiff(displayName, board.ModulePosition.Slot, ids.RackId, ids.UnitId,
                                   board.ModulePosition.DSNumber.ToString());
        }

        public IHardwareObjectDiff CreateHWObjectDiff(IHardwareObject hwObject)
        {
            return CreateHWObjectDiff(hwObject.Name, hwObject.ModulePosition.DSNumber.ToString());
        }

        public override bool HasDifference
        {
            // A node marked missing counts as different even when it has no differing parameters
            // or children.
            get { return missing || base.HasDifference || diffs.Any(x => x.HasDifference); }
        }

        public string Name
        {
            get { return name; }
        }

        private readonly string dsNumber;

        public string DsNumber
        {
            get { return dsNumber; }
        }

        public bool IsMissing
        {
            get { return missing; }
        }

        public IEnumerable<IHWObjectResult> Children
        {
            get
            {
                return
                    diffs.Where(diff => diff.HasDifference)
                         .Cast<IHWObjectResult>();
            }
        }

        /// <summary>
        /// The flag can only be set; nothing clears it.
        /// </summary>
        public void SetMissing()
        {
            missing = true;
        }

        private IBoardDiff CreateBoardDiff(string name, uint slot, string rackId, string unitId, string dsNumber)
        {
            var hardwareDiff = new BoardDiff(name, slot, rackId, unitId, dsNumber);
            diffs.Add(hardwareDiff);
            return hardwareDiff;
        }

        private IHardwareObjectDiff CreateHWObjectDiff(string name, string dsNumber)
        {
            var hardwareDiff = new HardwareObjectDiff(name, dsNumber);
            diffs.Add(hardwareDiff);
            return hardwareDiff;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(Name);
            // Parameter text and each differing child's text go through the inherited
            // NullSafeReplace before they are appended.
            stringBuilder.AppendLine(NullSafeReplace(base.ToString()));
            foreach (var hardwareObjectDiff in diffs)
            {
                if (!hardwareObjectDiff.HasDifference)
                {
                    continue;
                }

                // A single tab goes in front of each child, so only the first line of a multi-line
                // child text is indented.
                stringBuilder.Append('\t');
                stringBuilder.AppendLine(NullSafeReplace(hardwareObjectDiff.ToString()));
            }

            return stringBuilder.ToString();
        }
    }
}
