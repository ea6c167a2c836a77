/*
 * Sets up the InternalWiring value of a hardware object and rewires the object when that value
 * changes. Execute sets the current harness name from inventory data and fills the allowed range
 * with names read from *.harness files. It then registers ValueModified with the topology's event
 * broker under a WiringConstraint. On a later change, the harness file whose name matches is
 * stored in the inventory and sent to hardware when possible. The routing is then rebuilt:
 * connector pins first, then undo routing on the elements, then routing on each unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;
using torneTec.HostCoreServer.HWSystem.Log;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    class InitInternalWiringTask : HardwareObjectTaskBase
    {
        private const string NAME = "Name";
        /// <summary>
        /// The directory is relative to the application base directory; GetWiringFilenames turns
        /// the backslash into the platform separator.
        /// </summary>
        const string WiringDirectory = @"..\Plugins";
        const string WiringFilter = "*.harness";

        /// <summary>
        /// Set by Execute before the handler is registered, so WriteWiring always has an object to
        /// update.
        /// </summary>
        IHardwareObject savedObject; // Remember model

        public override string FullName { get { return "Init.InitModule"; } }

        public override bool Execute()
        {
            savedObject = HWObject;
            IValue wiring;
            // Without a Wiring\InternalWiring property nothing is set up and no handler is
            // registered.
            if(HWObject.Properties.TryGetValue("Wiring\\InternalWiring",out wiring))
            {
                SetCurrentHarness(wiring);
                var wirings = GetPossibleWirings();
                SetPossibleWirings(wirings, wiring);
                // Registered last, so the SetValue call made during setup happens before the
                // handler exists.
                HWObject.HWTopology.DataEventBroker.Register(ValueModified, new WiringConstraint());
            }
            return false;
        }

        private IList<string> GetPossibleWirings()
        {
            List<string> possibleWirings = new List<string>();

            // Every line containing "#Name:" in every harness file adds one trimmed name. A file
            // may add several names or none, and duplicates are kept.
            foreach (var file in GetWiringFilenames()) {
                using (TextReader reader = new StreamReader(file)){
                    string line = null;
                    while ((line = reader.ReadLine()) != null){
                        var match = NameParser.Match(line);
                        if (match.Success) {
                            possibleWirings.Add(match.Groups[NAME].Value.Trim());
                        }
                    }
                }
            }

            return possibleWirings;
        }

        static IEnumerable<string> GetWiringFilenames()
        {
            // For example, a base directory C:\app\bin\ gives C:\app\bin\..\Plugins, the Plugins
            // folder beside bin.
            var wiringPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WiringDirectory.Replace('\\', Path.DirectorySeparatorChar));

            if (Directory.Exists(wiringPath)){
                return Directory.GetFiles(wiringPath, WiringFilter);
            }
            // A missing folder yields no files, which leaves the range empty and means no change
            // can match a file.
            return new string[0];
        }

        static string GetWiringName(IValue value)
        {
            string result = null;
            // A null value gives a null name, which matches no file name in ValueModified.
            if (value.Value != null){
                result = value.Value.ToString();
            }
            return result;
        }

        void RecalculateRouting()
        {
            RecalculateWiring(HWObject.HWTopology);
        }

        /// <summary>
        /// A null topology is a no-op. The order matters: connector pins are created first, then
        /// Undo.Init.Routing clears signal connections, and only then does each unit route again on
        /// cleared pins.
        /// </summary>
        internal static void RecalculateWiring(ITopology topology)
        {
            if (null == topology) {
                return;
            }
            CreateConnectorPins(topology);
            ClearWiring(topology);
            CreateWiring(topology);
        }

        private static void CreateWiring(ITopology topology)
        {
            // Init.Routing runs only on Unit elements.
            foreach (var runTask in topology.GetElements("Unit")){
                ((IRunTask)runTask).Run("Init.Routing");
            }
        }

        private static void ClearWiring(ITopology topology)
        {
            // Runs Undo.Init.Routing, the name UndoRoutingTask uses to clear each signal pin's
            // connections. Unlike the other two steps, it passes null instead of a type name.
            foreach (var runTask in topology.GetElements(null)){
                ((IRunTask)runTask).Run("Undo.Init.Routing");
            }
        }

        private static void CreateConnectorPins(ITopology topology)
        {
            // Runs Init.InitModule again on each CON element.
            foreach (var runTask in topology.GetElements("CON")){
                ((IRunTask)runTask).Run("Init.InitModule");
            }
        }

        void SetCurrentHarness(IValue value)
        {
            // There are three outcomes. No inventory entry gives Undefined, text without "#Name:"
            // gives Unknown internal harness, and otherwise the trimmed name is used. For example,
            // text with the line "#Name: H1\r" sets H1.
            var harness = (string)HWObject.GetInventoryData("InternalWiring");
            if (harness != null){
                var match = NameParser.Match(harness);
                if (match.Success){
                    value.SetValue(match.Groups[NAME].Value.Trim());
                }
                else{
                    value.SetValue("Unknown internal harness");
                }
            }
            else{
                value.SetValue("Undefined");
            }
        }

        static void SetPossibleWirings(IList<string> wirings, IValue value)
        {
            // Only data-model values receive the range; any other value is left unchanged.
            var dataModelValue = value as IDataModelValue;
            if (null != dataModelValue) {
                dataModelValue.ConsistentValue.Range = new ItemRange<string>(wirings);
            }
        }

        void ValueModified(ValuesModifiedEventArgs args)
        {
            IValue value = null;
            // Only the last value in the event is used; earlier ones are ignored.
            foreach (var val in args){
                value = val;
            }
            if (null != value){
                var wiring = GetWiringName(value);
                foreach (var file in GetWiringFilenames()){
                    // The comparison is case-sensitive and uses the file name without its
                    // extension, so value H1 matches H1.harness. The names in the range come from
                    // "#Name:" lines, so they line up only where a file's name equals its
                    // "#Name:".
                    if (Path.GetFileNameWithoutExtension(file) == wiring){
                        if (WriteWiring(value, file)){
                           RecalculateRouting();
                        }
                    }  
                }
            }
        }
        /// <summary>
        /// Captures everything after "#Name:" up to the end of that line. The match may start
        /// anywhere within the line.
        /// </summary>
        readonly Regex NameParser = new Regex("(?<Start>#Name:)(?<Name>.*)");

        bool WriteWiring(IValue wiringValue, string wiringFile)
        {
            bool result = false;
            using (TextReader reader = new StreamReader(wiringFile)){
                // The whole file text goes into the inventory under InternalWiring, and
                // SetCurrentHarness parses that same key.
                var wiring = reader.ReadToEnd();
                ((IUpdateInventory)savedObject).Update("InternalWiring", wiring);
                // Set before the hardware write, so routing is rebuilt even when the description
                // is not a HIL description and only a warning is logged.
                result = true;
                var hilValue = wiringValue.HardwareDescription as IHilHardwareDescription;
                if (null != hilValue){
                    hilValue.Value = wiring;
                    savedObject.HWTopology.HardwareAccess.WriteToHardware(HWObject, hilValue);
                }
                else{
                    Logger.Warn("Cannot write wiring information");
                }
            }
            // True once the inventory holds the new harness, so ValueModified rebuilds the routing.
            return result;
        }
    }
}
