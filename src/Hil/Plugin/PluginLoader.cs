using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;
using ITask = torneTec.HostCoreServer.HWSystem.Frame.Plugins.ITask;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    /// <summary>
    /// Loader class for plugins.
    /// </summary>
    [Frame.PluginLoaderAttribute("SmartHil")]
    public class PluginLoader : IPluginLoader
    {
        #region IPluginLoader Members

        /// <summary>
        /// Returns collection of plugins according to given module position.
        /// </summary>
        /// <param name="position">Module position of current module.</param>
        /// <returns>Collection of plugins for this module.</returns>
        public ICollection<Frame.Plugins.ITask> GetPlugin(Frame.ModulePosition position)
        {
            var result = new List<ITask>();
            // Every module gets a translator domain task; "IocNetRouter" is passed as "Router".
            result.Add(new TranslatorDomainTask(position.DSNumber, position.ModuleType.Replace("IocNetRouter", "Router")));
            switch (position.ModuleType) {
                case "System":
                    result.Add(new InitTopologyEventsTask());
                    break;
                case "Unit":
                    result.Add(new WiringTask());
                    break;
                case "CON":
                    result.Add(new InitConnectorTask());
                    break;
                case "IONode":
                    // DS numbers 2680 and 2907 share a channel task; only 2907 also disables
                    // piggyback settings, combined with data model events under "Init.InitModule".
                    switch (position.DSNumber) {
                        case 2680:
                            result.Add(new DS2907ChannelTask()); 
                            result.Add(new InitDataModelEvents());
                            break;
                        case 2907:
                            result.Add(new DS2907ChannelTask()); 
                            result.Add(new CombineTask("Init.InitModule", new HardwareObjectTaskBase[] { new DisablePiggyback(), new InitDataModelEvents() }));
                            break;
                    }

                    // Added for every IO node whatever its DS number, after the DS specific tasks.
                    result.Add(new InitInternalWiringTask());
                    result.Add(new UndoRoutingTask());
                    result.Add(new UpdateEditingTask());
                    result.Add(new ActorChannelTask());
                    result.Add(new IONodeDefaultWiring());
                    break;
                case "AngleUnit":
                    result.Add(new AngleUnitUpdateTask());
                    break;
                // These types get only the translator domain task; unlisted types fare the same.
                case "CN":
                case "IocNetRouter":
                    break;
            }
            return result;
        }

        /// <summary>
        /// Query if the plugin is installed for the given module position.
        /// </summary>
        /// <param name="position">Module position of current module.</param>
        /// <returns>True if the plugin is installed, otherwise false.</returns>
        public bool IsPluginInstalled(Frame.ModulePosition position)
        {
            // Always reports installed, whatever the position.
            return true;
        }

        #endregion
    }
}
