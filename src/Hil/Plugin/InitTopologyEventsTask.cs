/*
 * Wires a HIL topology so that edits to rack and unit names spread to every element that carries
 * those ids. Execute must run once the topology has been assigned: it subscribes the Data handler
 * to changes of a fixed set of value names and registers three name checks with the same broker.
 * Data renames the rack or unit ids across the elements. It adds Rack elements that units need and
 * drops racks that are left with no unit. It recalculates the wiring, all inside a single
 * delayed-update bracket.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;
using torneTec.HostCoreServer.HWSystem.Hil.Constraint;
using torneTec.HostCoreServer.HWSystem.Hil.Checks;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.HostCoreServer.HWSystem.Extension;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    /// <summary>
    /// Plug-in task that registers the topology data event handler and the name checks.
    /// </summary>
    public class InitTopologyEventsTask : ITopologyDataEvents, ITask
    {
        /// <summary>
        /// Constant.
        /// </summary>
        private const String UNIT = "Unit";
        /// <summary>
        /// Reference to topology
        /// </summary>
        private ITopology topology = null;

        /// <summary>
        /// Actual Topology
        /// </summary>
        [Parameter("HardwareObject")]
        public ITopology Topology
        {
            get
            {
                return this.topology;
            }
            set
            {
                // A null assignment is ignored, so the previous topology stays in place; Execute
                // and Data both dereference this field and need a non-null value first.
                if (value != null)
                {
                    this.topology = value;
                }
            }
        }

        /// <summary>
        /// Executes the plug-in.
        /// </summary>
        /// <returns>True on error, false on success</returns>
        public bool Execute()
        {
            // Data is called only for changes to the five listed value names; the later checks are
            // registered separately and know nothing of this handler.
            this.topology.DataEventBroker.Register(this.Data, new DataConstraint(new string[] { "INTERNAL_LOAD", "InternalWiring", "RACKNAME", "UNITNAME", "SYSTEMNAME" }));
            this.topology.DataEventBroker.Register(new UniqueUnitNameCheck(Topology));
            this.topology.DataEventBroker.Register(new EmptyUnitNameCheck());
            this.topology.DataEventBroker.Register(new EmptyRackNameCheck());
            // Always reports success, since false means no error here.
            return false;
        }

        /// <summary>
        /// Returns the full name of the task.
        /// </summary>
        public string FullName
        {
            get
            {
                // A fixed identifier, returned whatever the topology holds.
                return "Init.InitModule";
            }
        }

        /// <summary>
        /// Gets called on topology change event
        /// </summary>
        public event EventHandler TopologyChanged;

        /// <summary>
        /// Runs once per batch of modified values; BeginUpdate and the finally-guarded EndUpdate
        /// wrap the whole batch, including the wiring recalculation, even if a step throws.
        /// </summary>
        private void Data(ValuesModifiedEventArgs args)
        {
            ((IDelayUpdatable)this.Topology).BeginUpdate();
            try
            {
                foreach (KeyValuePair<IValue, object> valuePair in args.Values)
                {
                    if (valuePair.Key.Name == "RACKNAME")
                    {
                        IDataModelValue dataModelValue = (IDataModelValue)valuePair.Key;
                        // The unit id comes from the UNITNAME sibling under the same parent, so
                        // only elements of that unit are rewritten at the step below.
                        string unitId = (string)dataModelValue.ConsistentValue.Parent.GetValue("UNITNAME").Value;
                        string rackId = (string)valuePair.Key.Value;
                        // Only the first router whose RACKNAME already equals the new rack id is
                        // used; with none, SetRackId does nothing.
                        ModulePosition router = GetRouters(rackId).FirstOrDefault();
                        SetRackId(rackId, router);
                        // Each SmartHilId of this unit whose rack id equals the pair's value is
                        // switched to the new rack id, e.g. value "R1" and new id "R2" moves the
                        // unit's elements from R1 to R2.
                        this.topology.GetElements(null).Select(x => x.ModulePosition).OfType<SmartHilId>().Where(x => x.RackId.Equals(valuePair.Value) && x.UnitId == unitId).Each(x => x.RackId = rackId);

                        // Remove Racks without a unit
                        ITopologyBuilder builder = CreateBuilder();
                        // Racks are added first for unit rack ids with no Rack, so the renamed
                        // rack id gets a Rack before stale ones are dropped.
                        CreateRackIfMissing(builder);
                        // This query is lazy, so each Any call below re-reads the units as they
                        // are at that moment.
                        var unitRackIds = Topology.GetElements(UNIT).Select(x => x.ModulePosition).OfType<SmartHilId>().Select(u => u.RackId);
                        // Only a Rack whose id equals the pair's value and that no unit still
                        // references is removed; racks of other ids are left alone.
                        this.topology.GetElements("Rack").Select(x => x.ModulePosition).OfType<SmartHilId>()
                            .Where(rack => Object.Equals(valuePair.Value, rack.RackId) && !unitRackIds.Any(x => x == rack.RackId))
                            .Each(builder.Remove);
                    }

                    if (valuePair.Key.Name == "UNITNAME")
                    {
                        IEnumerable<IHardwareObject> units = Topology.GetElements(null).Where(o => o.ModulePosition.ModuleType == UNIT);
                        // The rename runs only when the topology has exactly one unit; with zero
                        // or several units a UNITNAME change is not spread.
                        if (units.Count() == 1)
                        {
                            SmartHilId unit = units.First().ModulePosition as SmartHilId;
                            if (unit != null)
                            {
                                string oldUnitId = unit.UnitId;
                                // The old unit id is kept in oldUnitId because UnitId is overwritten
                                // inside the loop. Matching has to use the value from before the
                                // rename.
                                foreach (var id in this.Topology.GetElements(null)
                                    .Select(u => new { Id = u.ModulePosition as SmartHilId, Element = u })
                                    .Where(id => id.Id != null && id.Id.UnitId.Equals(oldUnitId)))
                                    {
                                        // Rewrites the id on every element that shared the old
                                        // unit id, not only the unit itself.
                                        id.Id.UnitId = (string)valuePair.Key.Value;
                                        if (id.Element.Properties.Contains("UNITNAME"))
                                        {
                                            // Keeps the element's own UNITNAME property in step
                                            // with the new id, but only where that property
                                            // exists.
                                            id.Element.Properties.GetValue("UNITNAME").SetValue(id.Id.UnitId);
                                        }
                                    }
                            }
                        }
                    }
                }
                // Runs once after all pairs are applied, so the wiring sees the final ids rather
                // than a half-renamed state.
                InitInternalWiringTask.RecalculateWiring(this.topology);
            }
            finally
            {
                ((IDelayUpdatable)this.topology).EndUpdate();
            }
        }


        private void SetRackId(string rackId, ModulePosition router)
        {
            // A null router means no router carries the new rack id yet, and no rack is renamed.
            if (router != null)
            {
                // find Unit with the same layer 
                var unit = this.topology.GetElements(UNIT)
                    .Select(x => x.ModulePosition)
                    .OfType<SmartHilId>()
                    .Where(u => u.Layer == router.Layer)
                    .FirstOrDefault();

                // The Rack element that shares the rack id of the unit on the router's layer is
                // renamed to the new rack id; without such a unit no rack is renamed.
                var rack = this.topology.GetElements("Rack")
                    .Select(x => x.ModulePosition)
                    .OfType<SmartHilId>()
                    .Where(r => unit != null && r.RackId == unit.RackId)
                    .FirstOrDefault();
                if (rack != null)
                {
                    rack.RackId = rackId;
                }
            }
        }
        /// <summary>
        /// Matches only IocNetRouter and CN elements that have a RACKNAME property; Object.Equals
        /// also makes a null rack id match a null property value.
        /// </summary>
        private IEnumerable<ModulePosition> GetRouters(string rackId)
        {
            return this.topology.GetElements(null)
                .Where(element =>
                {
                    if ((element.ModulePosition.ModuleType == "IocNetRouter" || element.ModulePosition.ModuleType == "CN")
                        && element.Properties.Contains("RACKNAME"))
                    {
                        return Object.Equals(rackId, element.Properties.GetValue("RACKNAME").Value);
                    }
                    return false;
                })
                .Select(element => element.ModulePosition);
        }
        /// <summary>
        /// Creates the needed topology builder
        /// </summary>
        /// <returns><see cref="ITopologyBuilder"/></returns>
        private ITopologyBuilder CreateBuilder()
        {
            // The builder is created through the assembly loader and must be bound to this
            // topology before any Remove or CreateRack call.
            ITopologyBuilder builder = AssemblyLoader.CreateObject<ITopologyBuilder>();
            builder.SetTopology(this.topology);
            return builder;
        }

        /// <summary>
        /// Creates a needed Rack if there is no existing one regarding the Unit
        /// </summary>
        /// <param name="builder">The <see cref="ITopologyBuilder"/></param>
        private void CreateRackIfMissing(ITopologyBuilder builder)
        {
            var rackIds = this.topology
                    .GetElements("Rack")
                    .Select(x => x.ModulePosition)
                    .OfType<SmartHilId>()
                    .Select(rack => rack.RackId);

            // Distinct keeps one entry per rack id, so units sharing a rack produce a single new
            // rack: unit rack ids A, A, B with existing racks {A} create only B.
            var unitRackIds = this.topology
                    .GetElements(UNIT)
                    .Select(x => x.ModulePosition)
                    .OfType<SmartHilId>()
                    .Select(unit => unit.RackId)
                    .Distinct();

            // rackIds is lazy and is queried again for each candidate, so it reflects any rack the
            // builder has already added to the topology.
            foreach (string rackId in unitRackIds
                .Where(rackId => !rackIds.Contains(rackId)))
            {
                InventoryHelpers.CreateRack(builder, rackId);
            }
        }
    }
}
