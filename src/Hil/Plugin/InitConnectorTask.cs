/*
 * Wiring task that reads the connections from the wiring text and adds one signal per connection
 * to the connector's pin creator, named after that connection's connector.
 */
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Hil.Wiring;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
	public class InitConnectorTask : AbstractWiringTask
	{
		public override string FullName
		{
			get { return "Init.InitModule"; }
		}

		protected override void DoExecute(string wiring)
		{
			Logger.Debug("Initializing Connector");

			var connections = ReadConnections(wiring);
			IConnector connector = GetConnector();

			// When there is no connector, the wiring is still read but nothing is added.
			if (connector != null)
			{
				IConnectorPinCreator connectorPinCreator = connector.GetConnectorPinCreator();

				foreach (Connection connection in connections)
				{
					// Every signal gets position 0, 0 with the connector name; the connection's
					// board is not used here.
					connectorPinCreator.AddSignal(connection.Connector, new SignalPosition(0, 0, connection.Connector));
				}
			}
		}
	}
}
