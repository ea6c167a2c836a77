// Stand-in for the host's hardware browser (HWSystem.Browser): orders module positions into a tree
// by the parent and child rules of a layout text, <Module Type=".."> elements nested as parent and child.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Browser
{
    public class CompareInfo
    {
        public CompareInfo(IEnumerable<ModulePosition> modules)
        {
            Modules = modules.ToList();
        }

        public IEnumerable<ModulePosition> Modules { get; }
    }

    public class ModulePositionCompare
    {
        private readonly XmlDocument layout = new XmlDocument();

        public ModulePositionCompare(TextReader reader)
        {
            layout.Load(reader);
        }

        public IList<ModulePosition> GetDirectSubelements(ModulePosition parent, CompareInfo info)
        {
            return DoGetDirectSubelements(parent, info);
        }

        /// <summary>The modules whose parent is the given one.</summary>
        protected virtual IList<ModulePosition> DoGetDirectSubelements(ModulePosition parent, CompareInfo info)
        {
            return info.Modules.Where(m => Equals(GetParent(m, info), parent)).ToList();
        }

        /// <summary>The module of the layout's parent type that may be the child's parent.</summary>
        public virtual ModulePosition GetParent(ModulePosition child, CompareInfo info)
        {
            var expected = GetParent(child, layout);
            return expected == null ? null : info.Modules.FirstOrDefault(m => m.ModuleType == expected.ModuleType && IsRealParent(m, child));
        }

        /// <summary>The parent position as the layout places it: the parent type with the child's numbers.</summary>
        protected virtual ModulePosition GetParent(ModulePosition child, XmlDocument doc)
        {
            var parent = doc.SelectSingleNode(string.Format("//Module[@Type='{0}']", child.ModuleType))?.ParentNode as XmlElement;
            if (parent == null || parent.Name != "Module")
            {
                return null;
            }
            return new ModulePosition(child.System, child.Rack, child.Layer, child.Board, child.Slot, child.DSNumber, parent.GetAttribute("Type"), child.Channel);
        }

        /// <summary>
        /// A module may be the parent of another when they share the system and each of its rack,
        /// layer and slot numbers that is set.
        /// </summary>
        protected virtual bool IsRealParent(ModulePosition parent, ModulePosition module)
        {
            return parent.System == module.System && (parent.Rack == 0 || parent.Rack == module.Rack)
                && (parent.Layer == 0 || parent.Layer == module.Layer) && (parent.Slot == 0 || parent.Slot == module.Slot);
        }

        /// <summary>The child and its ancestors up to the top.</summary>
        public virtual ICollection<ModulePosition> GetCompleteTreePart(ModulePosition child, CompareInfo info)
        {
            var result = new List<ModulePosition>();
            for (var position = child; position != null && !result.Contains(position); position = GetParent(position, info))
            {
                result.Add(position);
            }
            return result;
        }
    }
}
