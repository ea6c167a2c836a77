/*
 * Abstract comparer that adds rack-to-unit links on top of ModulePositionCompare and hands its
 * reader to the base class. When both sides are SmartHilId, racks and units are linked by equal
 * RackId in child lookups, parent checks and both GetParent overloads. Every other case goes to
 * the base class.
 */
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
	public abstract class HilComparer : ModulePositionCompare
	{
		private const string UNIT = "Unit";
		private const string RACK = "Rack";

		protected HilComparer(TextReader reader)
			: base(reader)
		{
		}

		protected override IList<ModulePosition> DoGetDirectSubelements(ModulePosition parent, CompareInfo info)
		{
			if (parent.ModuleType == RACK)
			{
				var parentId = parent as SmartHilId;
				if (parentId != null)
				{
					// Units come back in list order, matched by RackId alone with no System check.
					return new List<ModulePosition>(info.Modules.OfType<SmartHilId>()
						.Where(m => m.ModuleType == UNIT
							&& m.RackId == parentId.RackId));
				}
			}
			return base.DoGetDirectSubelements(parent, info);
		}

		/// <summary>
		/// Checks if a module may become parent to another module, regardless whether it
		/// really is
		/// </summary>
		/// <param name="parent">Checks if this module may be the parent</param>
		/// <param name="module">Checks if this module has the possibility to be a child of
		/// <see cref="parent"/></param>
		protected override bool IsRealParent(ModulePosition parent, ModulePosition module)
		{
			if (parent.ModuleType == RACK
				&& module.ModuleType == UNIT)
			{
				SmartHilId parentId = parent as SmartHilId;
				SmartHilId moduleId = module as SmartHilId;
				if (parentId != null && moduleId != null)
				{
					// If either side is not a SmartHilId, there is no RackId to compare, and the
					// base rule decides.
					return parentId.RackId == moduleId.RackId;
				}
			}
			return base.IsRealParent(parent, module);
		}

		public override ModulePosition GetParent(ModulePosition child, CompareInfo info)
		{
			if (child.ModuleType == UNIT)
			{
				var unitId = child as SmartHilId;
				if (unitId != null)
				{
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
					// Rewraps the XML result as a SmartHilId that carries the unit's RackId, since
					// CopyId passes only the position fields.
					SmartHilId parentId = CopyId(result);
					parentId.RackId = unitId.RackId;
					result = parentId;
				}
			}
			if (child.ModuleType == "IONode")
			{
				// IONode parents are returned as SmartHilId copies, with no extra ID set.
				result = CopyId(result);
			}
			return result;
		}

		private static SmartHilId CopyId(ModulePosition parent)
		{
			return new SmartHilId(parent.System,
				parent.Rack, parent.Layer, parent.Board, parent.Slot, parent.DSNumber, parent.ModuleType, parent.Channel);
		}


	}
}
