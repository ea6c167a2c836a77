/*
 * Runs a named group of hardware object tasks as one task. Setting HWObject forwards the object to
 * every subtask, and Execute then runs all of them.
 */
using System.Collections.Generic;

using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    internal class CombineTask : ITask
    {
        private readonly string name;
        private readonly IEnumerable<HardwareObjectTaskBase> tasks;

        private IHardwareObject hwObject;

        public CombineTask(string name, IEnumerable<HardwareObjectTaskBase>  tasks)
        {
            this.name = name;
            this.tasks = tasks;
        }

        private void SetHWObject()
        {
            foreach (var hardwareObjectTaskBase in tasks)
            {
                hardwareObjectTaskBase.HWObject = HWObject;
            }
        }

        #region ITask Members

        public bool Execute()
        {
            bool result = false;
            foreach (var hardwareObjectTaskBase in tasks)
            {
                // Every subtask runs even after one succeeds. The result is true if any subtask
                // returned true, and false for an empty group.
                result = hardwareObjectTaskBase.Execute()? true : result;
            }

            return result;
        }

        public string FullName
        {
            get { return name; }
        }

        [Parameter("HardwareObject")]
        public IHardwareObject HWObject
        {
            get { return hwObject; }
            set
            {
                hwObject = value;
                // Forwarding here keeps all subtasks on the same hardware object as this task.
                SetHWObject();
            }
        }
        #endregion
    }
}
