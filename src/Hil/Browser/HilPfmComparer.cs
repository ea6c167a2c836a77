/*
 * Extends module position comparison with IOCNET links between machines. A router module is
 * reparented under the module that a Unit on the router's layer names as its router. A module with
 * an IOCNET connection gains, as extra children, the routers of the units that point to its layer.
 * The constructor sets which module types count as IOCNET connections, and the default is
 * IocNetRouter alone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
    public abstract class HilPfmComparer : ModulePositionCompare
    {
        protected const string ROUTER = "IocNetRouter";

        private readonly IEnumerable<string> routerTypes = new[] { ROUTER };

        protected HilPfmComparer(TextReader reader) : base(reader)
        {
        }

        protected HilPfmComparer(TextReader reader, IEnumerable<string> routerTypes)
            : base(reader)
        {
            this.routerTypes = routerTypes;
        }

        public override ModulePosition GetParent(ModulePosition child, CompareInfo info)
        {
            var modules = info.Modules;
            var parent = base.GetParent(child, info);

            // For a router child, the base parent is replaced. The code finds a Unit on the
            // child's layer, takes its Router value, and picks the first module with an IOCNET
            // connection on that layer; when no module matches, the parent becomes null.
            if (child.ModuleType == ROUTER)
            {
                parent =
                    modules.Where(
                        position => HasIocNetConnection(position) && position.Layer ==
                                    modules.OfType<SmartHilId>().Where(
                                        unit => unit.ModuleType == "Unit" &&
                                                   unit.Layer == child.Layer).Select(
                                                       unit => unit.Router).FirstOrDefault()).FirstOrDefault();
            }
            return parent;
        }

        protected override IList<ModulePosition> DoGetDirectSubelements(ModulePosition parent, CompareInfo info)
        {
            var modules = info.Modules;
            var list = base.DoGetDirectSubelements(parent, info);

            // Routers on the layers of units whose Router equals this parent's layer are added.
            // Union drops any that the base list already holds.
            if (HasIocNetConnection(parent))
            {
                var otherMachines =
                    modules.Where(
                        position =>
                        position.ModuleType == ROUTER &&
                        modules.OfType<SmartHilId>().Where(module => module.Router == parent.Layer &&
                                                                     module.ModuleType == "Unit")
                              .Select(module => module.Layer).Contains(
                                  position.Layer));

                list = list.Union(otherMachines).ToList();
            }
            return list;
        }

        private bool HasIocNetConnection(ModulePosition parent)
        {
            return routerTypes.Any(x => parent.ModuleType == x);
        }
    }
}
