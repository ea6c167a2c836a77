/*
 * Routes front-panel connector signals to the internal signals of IO nodes on the task's layer.
 * Connections between board and connector are read from the layer wiring. For each IO node with
 * Wiring inventory data, the board wiring is parsed for the node's slot. Each resulting board
 * connection is then followed through the layer wiring to front-panel pins. The connector signal
 * found at each pin is added to every internal signal whose name matches the board side. The task
 * runs under the name Init.Routing.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Builder;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;
using torneTec.HostCoreServer.HWSystem.Hil.Wiring;
using torneTec.HostCoreServer.HWSystem.Log;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    class WiringTask : AbstractWiringTask
    {
        public override string FullName
        {
            get
            {
                return "Init.Routing";
            }
        }

        protected override void DoExecute(string wiring)
        {
            Logger.Debug("Initializing Wiring");
            var connector = GetConnector();
            if (connector == null)
            {
                // Without a connector there is nothing to route to, so no IO node is touched.
                return;
            }
            var connections = ReadConnections(wiring);
            foreach (IIONode ioNode in HWObject.HWTopology.GetElements("IONode")
                .Where(x => x.ModulePosition.Layer == HWObject.ModulePosition.Layer))
            {
                // Nodes whose Wiring data is missing or not a string are skipped entirely.
                var boardWiring = ioNode.GetInventoryData("Wiring") as string;
                if (boardWiring != null)
                {
                    var slot = ioNode.ModulePosition.Slot;
                    var boardConnections = Wiring.Parser.ParseBoardWiring(boardWiring, slot);
                    // If the node's own wiring yields no connections, built-in wiring is used for
                    // the listed DS numbers; for any other number GetDefaultWiring returns the
                    // same text, which is simply parsed again.
                    if (boardConnections.Count==0)
                    {
                        boardConnections = Wiring.Parser.ParseBoardWiring(GetDefaultWiring(ioNode.DSNumber, boardWiring), slot);
                    }
                    foreach (var boardConnection in boardConnections)
                    {
                        foreach (var frontPanelConnection in FindConnectedFront(boardConnection.Connector, connections))
                        {
                            var signal = connector.GetSignal(new SignalPosition(0, 0, frontPanelConnection));
                            // A null result means the connector has no signal at that pin, so the
                            // pin is skipped.
                            if (signal != null)
                            {
                                foreach (var iosignal in ioNode.Signals)
                                {
                                    var internalSignal = (IInternalSignal)iosignal;
                                    // The match is an exact, case-sensitive string comparison, and
                                    // one front-panel signal is added to every internal signal
                                    // with that name.
                                    if (internalSignal.Name == boardConnection.Board)
                                    {
                                        internalSignal.Add(signal);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static string GetDefaultWiring(uint dsNumber, string boardWiring)
        {
            switch (dsNumber)
            {
                case 2601:
                    return Wiring.Wiring.DS2601;
                case 2621:
                    return Wiring.Wiring.DS2621;
                case 2642:
                    return Wiring.Wiring.DS2642;
                case 2671:
                    return Wiring.Wiring.DS2671;
            }
            return boardWiring;
        }

        /// <summary>
        /// Lazily yields, in list order, the connector side of every connection whose board side
        /// equals start. Example: connections (A, P1), (B, P2) and (A, P3) with start A yield P1
        /// and then P3; an unknown start yields nothing.
        /// </summary>
        private static IEnumerable<string> FindConnectedFront(string start, IEnumerable<Connection> connections)
        {
            foreach (var connection in connections)
            {
                if (start == connection.Board)
                {
                    yield return connection.Connector;
                }
            }
        }
    }
}
