/*
 * Pairs a board name with a connector name from wiring. Its constructor is internal, so only this
 * assembly creates instances. ToString renders it as "Board => Connector: board => connector".
 */
namespace torneTec.HostCoreServer.HWSystem.Hil.Wiring
{
    public class Connection
    {
        private readonly string board;
        private readonly string connector;

        internal Connection(string board, string connector)
        {
            this.board = board;
            this.connector = connector;
        }

        public string Board
        {
            get { return board; }
        }

        public string Connector
        {
            get { return connector; }
        }

        public override string ToString()
        {
            return string.Format("Board => Connector: {0} => {1}", board, connector);
        }
    }
}
