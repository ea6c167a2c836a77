using System;
using System.Linq;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    /// <summary>
    /// Adds translator domain and resource file entries to the meta information
    /// </summary>
    class TranslatorDomainTask : ITask
    {
        private readonly uint dsNumber;

        /// <summary>
        /// Holds the domain, which is written only when it is missing, so an existing domain is
        /// never replaced.
        /// </summary>
        private const string Path = "MetaInformation\\Translator\\TranslationDomain";
        private const string ResourceName = "TypeATopology";
        private const string ResourceFiles = "MetaInformation\\Translator\\ResourceFiles";

        /// <summary>
        /// Set through the Properties parameter; Execute expects it to be assigned first, because a
        /// null value fails on first use.
        /// </summary>
        INode properties = null;
        private readonly string type;

        internal TranslatorDomainTask(uint dsNumber, string type)
        {
            this.dsNumber = dsNumber;
            this.type = type;
        }

        ///<summary>Context parameters</summary>
        [Parameter("Properties")]
        public INode Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        ///<inheritdoc />
        public string FullName
        {
            get { return "Init.TranslatorDomain"; }
        }

        ///<inheritdoc />
        public bool Execute()
        {
            InitTranslatorDomain();

            // Always returns false after initialising.
            return false;
        }

        private void AddResourceFiles()
        {
            // DS number 0 writes only the common resource file entry.
            if(dsNumber != 0)
            {
            properties.AddOrUpdateValue(ResourceFiles + string.Format("\\ResourceFileDS{0}{1}",dsNumber,this.type), string.Format("DS{0}{1}",dsNumber,this.type));
            // The type-specific file and the common DS file each have their own key; e.g.
            // dsNumber 5 of type "IONode" gives ResourceFileDS5IONode = "DS5IONode" and ResourceFileDS5 = "DS5".
            properties.AddOrUpdateValue(ResourceFiles + string.Format("\\ResourceFileDS{0}", dsNumber), string.Format("DS{0}", dsNumber));
            }
            properties.AddOrUpdateValue("MetaInformation\\Translator\\ResourceFiles\\ResourceFile", ResourceName);
        }

        private void AddTranslatorDomain()
        {
            if (!Properties.Contains(TranslatorDomainTask.Path)) //Only add if not exists
            {
                // Domain is "DS" followed by the number, e.g. 5 gives "DS5" and 0 gives "DS0".
                Properties.AddOrUpdateValue(Path, "DS"+dsNumber);
            }
        }

        private void InitTranslatorDomain()
        {
            // The domain is added before the resource files are written.
            AddTranslatorDomain();
            AddResourceFiles();
        }
    }
}
