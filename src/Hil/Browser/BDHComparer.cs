/*
 * Walks the BDH hardware tree in both directions over the module list in CompareInfo, where Rack,
 * Unit and IONode positions carry rack and unit IDs as SmartHilId. Child lookups link racks to
 * units by RackId and units to their nodes by UnitId, and other parents go to the base comparer.
 * GetCompleteTreePart climbs upward through GetParentInternal, one level per call, until no parent
 * is found.
 */
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
	[ModulePositionCompare(Context = "BDH")]
	public class BDHComparer : ModulePositionCompare
	{
		private const string UNIT = "Unit";
		private const string RACK = "Rack";

		public BDHComparer()
				: base(Hil.Resource1.HilHardware)
		{
		}

		protected override IList<ModulePosition> DoGetDirectSubelements(ModulePosition parent, CompareInfo info)
		{
			if (parent.ModuleType == RACK)
			{
				var parentId = parent as SmartHilId;
				if (parentId != null)
				{
					// Units are matched by RackId alone, with no System check, so a rack collects
					// every unit with its RackId.
					return new List<ModulePosition>(info.Modules.OfType<SmartHilId>()
						.Where(m => m.ModuleType == UNIT
							&& m.RackId == parentId.RackId).OrderBy(m => m.RackId));
				}
			}
			if (parent.ModuleType == UNIT)
			{
				var parentId = parent as SmartHilId;
				if (parentId != null)
				{
					// Only IONode, CN and IocNetRouter entries with the parent's UnitId count as
					// children, and they come back sorted by slot.
					return new List<ModulePosition>(info.Modules.OfType<SmartHilId>()
						.Where(m => new[] { "IONode", "CN", "IocNetRouter" }.Any(x =>
							x.Equals(m.ModuleType)) && 
							m.UnitId == parentId.UnitId)
						.OrderBy(m => m.Slot));
				}
			}
			return base.DoGetDirectSubelements(parent, info);
		}

		public override ICollection<ModulePosition> GetCompleteTreePart(ModulePosition child, CompareInfo info)
		{
			// The list is not root-first: it holds the child, then a fixed System position, then
			// each ancestor from nearest upward, e.g. IONode, Unit, Rack for an IOChannel.
			List<ModulePosition> result = new List<ModulePosition>();
			result.Add(child);
			result.Add(new ModulePosition(1, 0, 0, 0, 0, 0, "System"));
			ModulePosition nextParent = child;
			// The loop stops at the first null; a System entry reaches the default case, which
			// returns null.
			while ((nextParent = GetParentInternal(nextParent, info)) != null)
			{
				result.Add(nextParent);
			}
			return result;
		}

		private static ModulePosition GetParentInternal(ModulePosition child, CompareInfo info)
		{
			ModulePosition result = null;
			var id = child as SmartHilId;
			switch (child.ModuleType)
			{
				case "IOChannel":
					// IOChannel needs no SmartHilId, since its IONode is found by equal slot,
					// board, layer and system.
					result = info.Modules.Where(module =>
						module.ModuleType == "IONode"
							&& module.Slot == child.Slot && module.Board == child.Board && module.Layer == child.Layer
							&& module.System == child.System
						).FirstOrDefault();
					break;
				case "IONode":
					if (id == null)
						break;
					result = info.Modules.OfType<SmartHilId>().Where(module =>
						module.ModuleType == UNIT
							&& module.UnitId == id.UnitId && module.System == child.System
						).FirstOrDefault();
					break;
				case UNIT:
					// Without a SmartHilId there is no RackId to match, so the walk stops.
					if (id == null)
						break;
					result = info.Modules.OfType<SmartHilId>().Where(module =>
						module.ModuleType == RACK
							&& module.System == child.System && module.RackId == id.RackId)
							.FirstOrDefault();
					break;
				case RACK:
					result = info.Modules.OfType<SmartHilId>().Where(module => module.ModuleType == "System").FirstOrDefault();
					break;
				default:
					break;
			}
			return result;
		}

		public override ModulePosition GetParent(ModulePosition child, CompareInfo info)
		{
			if (child.ModuleType == UNIT)
			{
				var unitId = child as SmartHilId;
				if (unitId != null)
				{
					// Unlike GetParentInternal, this matches the rack on RackId only and ignores
					// System.
					return info.Modules.OfType<SmartHilId>().Where(module => module.ModuleType == RACK && module.RackId == unitId.RackId).FirstOrDefault();
				}
			}
			return base.GetParent(child, info);
		}

		protected override ModulePosition GetParent(ModulePosition child, System.Xml.XmlDocument doc)
		{
			var result = base.GetParent(child, doc);
			if (child.ModuleType == UNIT)
			{
				SmartHilId unitId = child as SmartHilId;
				if (unitId != null)
				{
					// Rewraps the rack found in the XML as a SmartHilId and gives it the unit's
					// RackId, so parent and child carry the same rack ID.
					SmartHilId parentId = CopyId(result);
					parentId.RackId = unitId.RackId;
					result = parentId;
				}
			}
			if (child.ModuleType == "IONode")
			{
				result = CopyId(result);
			}
			return result;
		}

		private static SmartHilId CopyId(ModulePosition parent)
		{
			// Only the plain position fields are passed here, which is why the Unit branch sets
			// RackId after copying.
			return new SmartHilId(parent.System,
				parent.Rack, parent.Layer, parent.Board, parent.Slot, parent.DSNumber, parent.ModuleType, parent.Channel);
		}
	}
}
