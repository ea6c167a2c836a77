/*
 * Keeps a topology of hardware objects and a device reached through a device handle in step with
 * each other. Value changes reported by the topology's data event broker go to DataEvent and then
 * Write, which skips values the device already holds and refuses to write while access is denied.
 * Otherwise it opens an inventory session and a restriction handle at the DefaultNames level,
 * writes converted values and applies each commit address. Sync pushes topology parameters whose
 * names end in NAME back to the device when they differ from its inventory memory. The nested
 * handler rebuilds a topology from the device on each inventory change, merges it into the
 * existing one and then calls Sync. Device events are hooked only by RegisterHardwareEvents, and
 * losing the device unhooks them and clears the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.XPath;

using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;
using torneTec.HostCoreServer.HWSystem.Hil.Plugin;
using torneTec.HostCoreServer.HWSystem.Hil.Checks;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Log;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.Hil.Hardware
{
	/// <summary>
	/// This is the hardware access implementation for HIL devices.
	/// </summary>
	[HardwareAccess("SmartHil")]
	public class HardwareAccess : IHardwareAccess
	{
		private readonly ILogger logger = LoggerFactory.GetLogger(typeof(HardwareAccess));

		/// <summary>
		/// Null when built from the topology alone, and set to null again once the device becomes
		/// inaccessible; most members here dereference it without checking.
		/// </summary>
		private IHimDeviceHandle deviceHandle;
		private readonly ITopology topology;
		private readonly InventoryUpdateHandler updateHandler;

		/// <summary>
		/// Gets the device handle to access all services and the device.
		/// </summary>
		/// <value>The device handle.</value>
		public IHimDeviceHandle DeviceHandle
		{
			get { return deviceHandle; }
		}

		/// <summary>
		/// Returns the topology object to this hardware.
		/// </summary>
		/// <value>The topology.</value>
		public ITopology Topology
		{
			get { return topology; }
		}

		/// <summary>
		/// Called when a topology change at target is occured.
		/// </summary>
		public event EventHandler<ModulePositionsEventArgs> ConfigurationChanged;

		/// <summary>
		/// Called when the hardware access is destroyed after the system became inaccessible.
		/// </summary>
		public event EventHandler Disconnected;

		/// <summary>
		/// Called when a hardware process is started and the interface is busy.
		/// </summary>
		public event EventHandler<HardwareBusyEventArgs> HardwareBusy;

		/// <summary>
		/// Called when the topology was updated after an inventory change.
		/// </summary>
		public event EventHandler TopologyChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="HardwareAccess"/> class.
		/// </summary>
		/// <param name="deviceHandle">The device handle.</param>
		/// <param name="topology">The current topology.</param>
		public HardwareAccess(IHimDeviceHandle deviceHandle, ITopology topology)
			: this(topology)
		{
			// The chained constructor has already run at this point, so topology is set, which the
			// handler's constructor needs in order to attach its builder to it.
			updateHandler = new InventoryUpdateHandler(this);
			this.deviceHandle = deviceHandle;

			// Subscribes DataEvent to the broker so that value changes reach the device. The
			// topology-only constructor skips this and leaves the handler null.
			RegisterDataEvents();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HardwareAccess"/> class.
		/// </summary>
		/// <param name="topology">The current topology.</param>
		public HardwareAccess(ITopology topology)
		{
			this.topology = topology;
			// Registers an accessibility check that holds this instance, for both constructors.
			topology.DataEventBroker.Register(new HardwareAccessibleCheck(this));
		}
		/// <summary>
		/// Synchronizes topology with hardware.
		/// </summary>
		public void Sync()
		{
			try
			{
				// All writes and commits below share this one session, which is disposed when the
				// method exits, including on early return.
				using (var inventorySession = deviceHandle.InventoryControl.CreateSession())
				{
					var doc = deviceHandle.InventoryControl.ReadMemory();
					var xPathDocument = doc.CreateNavigator();
					var hwObjects = topology.GetElements();

					// Keeps only parameters with a HIL description whose names end in NAME and
					// whose device value differs, then groups them by commit address so each group
					// can be written and then applied once.
					var outOfSync = (from hwObject in hwObjects
									 from parameter in GetAllValues(hwObject.Properties)
									 let hardwareDescription = parameter.HardwareDescription as IHilHardwareDescription
									 where hardwareDescription != null && parameter.Name.EndsWith("NAME") && !EqualValues(xPathDocument, hardwareDescription.Address, parameter.Value)
									 group new
									 {
										 Address = hardwareDescription.Address,
										 Value = parameter.Value,
										 DataType = hardwareDescription.DataType
									 } by hardwareDescription.CommitAddress into outOfSyncGroups
									 select outOfSyncGroups).ToList();

					// Nothing differs, so no restriction handle is requested.
					if (outOfSync.Count == 0)
					{
						return;
					}

					using (var restriction = deviceHandle.CreateAccessRestrictionHandle())
					{
						// If the DefaultNames level cannot be set, nothing is written and only an
						// info message is submitted.
						if (restriction.SetLevel(HimAccessRestrictionLevelCn.DefaultNames))
						{
							foreach (var group in outOfSync)
							{
								foreach (var item in group)
								{
									WriteParameterValue(inventorySession, restriction, item.Address, item.Value, item.DataType);
								}

								// Applied after every item in the group has been written, so a
								// commit address with two changed parameters gets two writes and
								// one apply.
								deviceHandle.InventoryControl.ApplyParameter(inventorySession, restriction, group.Key);
							}
						}
						else
						{
							MessageFactory.MessageManager.SubmitInfo(Message.DefaultNamesPlatformLocked);
						}
					}
				}
			}
			catch (Exception)
			{
				// Any failure here, including reading memory or opening the session, becomes a
				// single error message and is not rethrown.
				MessageFactory.MessageManager.Submit(new ErrorMessage(Message.WriteDefaultNamesFailed));
			}
		}

		/// <summary>
		/// Looks up the address in the inventory memory XML and compares its VALUE text with the
		/// topology value, so two values are equal here only when the topology value is the same
		/// string.
		/// </summary>
		private static bool EqualValues(XPathNavigator xPathDocument, string address, object value)
		{
			// Turns bracket indices into INDEX attribute tests, e.g. "A[2]/B" becomes
			// "A[@INDEX='2']/B/VALUE".
			var path = address.Replace("[", "[@INDEX='").Replace("]", "']") + "/VALUE";
			var navigator = xPathDocument.SelectSingleNode(path);
            // A missing node counts as equal, so parameters absent from memory are never written
            // by Sync.
            return navigator == null || Equals(navigator.Value, value);
		}

		/// <summary>
		/// Walks the tree lazily and depth first, giving a node's own values before those of its
		/// sub nodes.
		/// </summary>
		IEnumerable<IValue> GetAllValues(INode node)
		{
			foreach (IValue value in node.Values)
			{
				yield return value;
			}
			foreach (INode subNode in node.Nodes)
			{
				foreach (IValue subValue in GetAllValues(subNode))
				{
					yield return subValue;
				}
			}
		}

		/// <summary>
		/// Shows whether hardware access is denied.
		/// </summary>
		/// <value><c>true</c> if [hardware access denied]; otherwise, <c>false</c>.</value>
		public bool HardwareAccessDenied
		{
			// The null check comes first and short-circuits, so the two device queries are never
			// reached without a handle.
			get { return deviceHandle == null || IsApplicationRunning() || IsDeviceLocked(); }
		}

		/// <summary>
		/// Treats the device as locked when the DefaultNames level cannot be set or setting it
		/// throws. Without a handle it returns false.
		/// </summary>
		internal bool IsDeviceLocked()
		{
			bool result = false;
			if (deviceHandle != null)
			{
				try
				{
					using (var restriction = deviceHandle.CreateAccessRestrictionHandle())
					{
						result = !restriction.SetLevel(HimAccessRestrictionLevelCn.DefaultNames);
					}
				}
				catch
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Begins the update of multiple one way route configurations at once.
		/// </summary>
		public void BeginUpdate()
		{
		}

		/// <summary>
		/// Writes all values.
		/// </summary>
		public void DataEvent(ValuesModifiedEventArgs args)
		{
			// Keys each value by its hardware address with the raw, unconverted value. Two values
			// with the same address make ToDictionary throw, and a description that is not a HIL
			// description throws on the cast.
			var values = args.Values.ToDictionary(item => ((IHilHardwareDescription)item.Key.HardwareDescription).Address, item => item.Key.Value);

			// The dictionary only feeds the up-to-date check; the writes themselves go through the
			// original values.
			Write(values, (session, restriction) => WriteParametersOnChange(session, restriction, args));
		}

		/// <summary>
		/// Writes every value first and then applies each distinct commit address once, in order of
		/// first appearance. For example, commit addresses X, X, Y give three writes followed by
		/// applies of X and Y.
		/// </summary>
		private void WriteParametersOnChange(IInventorySession session, IHimAccessRestrictionHandle restriction, IEnumerable<IValue> args)
		{
			var itemsToCommit = new List<string>();
			foreach (var arg in args)
			{
				var hilHardwareDescription = (IHilHardwareDescription)arg.HardwareDescription;
				WriteParameterValue(session, restriction, hilHardwareDescription.Address, arg.Value, hilHardwareDescription.DataType);
				if (!itemsToCommit.Contains(hilHardwareDescription.CommitAddress))
				{
					itemsToCommit.Add(hilHardwareDescription.CommitAddress);
			    }
			}

			foreach (var item in itemsToCommit)
			{
			    deviceHandle.InventoryControl.ApplyParameter(session, restriction, item);
			}
		}

		/// <summary>
		/// The declared data type converts the value before it is handed to the inventory control.
		/// </summary>
		void WriteParameterValue(IInventorySession session, IHimAccessRestrictionHandle restriction, string address, object obj, string type)
		{
			var value = ConvertType(obj, type);
			deviceHandle.InventoryControl.WriteParameterValue(session, restriction, address, value);
		}

	    /// <summary>
	    /// Callback that Write runs inside its open session and restriction handle, after all
	    /// checks have passed.
	    /// </summary>
	    private delegate void WriteAction(IInventorySession session, IHimAccessRestrictionHandle restriction);

		/// <summary>
		/// Maps a data type name to the matching Convert call, so for example "Float32" with the
		/// string "1.5" parses with the invariant culture to 1.5f. Values out of range throw, such
		/// as 200 for "Int8". "String" turns null into an empty string, and unknown types pass the
		/// value through unchanged.
		/// </summary>
		internal static object ConvertType(object o, string type)
		{
			object result;

			switch (type)
			{
				case "Int8":
					result = Convert.ToSByte(o);
					break;

				case "Int16":
					result = Convert.ToInt16(o);
					break;

				case "Int32":
					result = Convert.ToInt32(o);
					break;

				case "UInt8":
					result = Convert.ToByte(o);
					break;

				case "UInt16":
					result = Convert.ToUInt16(o);
					break;

				case "UInt32":
					result = Convert.ToUInt32(o);
					break;

				case "Long64":
					result = Convert.ToInt64(o);
					break;

				case "ULong64":
					result = Convert.ToUInt64(o);
					break;

				case "Float32":
					result = Convert.ToSingle(o, CultureInfo.InvariantCulture);
					break;

				case "Float64":
					result = Convert.ToDouble(o, CultureInfo.InvariantCulture);
					break;

				case "String":
					result = (o ?? string.Empty).ToString();
					break;

				default:
					result = o;
					break;
			}

			return result;
		}

		/// <summary>
		/// Checks run in a fixed order. Values the device already holds return quietly, and access
		/// denied returns with only a debug log. An application running, or a restriction level
		/// that cannot be set after the session opens, throws InvalidOperationException.
		/// </summary>
		private void Write(IEnumerable<KeyValuePair<string, object>> values, WriteAction write)
		{
			if (IsHardwareUpToDate(values))
			{
				return;
			}

			if (HardwareAccessDenied)
			{
                Logger.Debug("Cannot write to hardware access denied");
				return;
			}

			using (var inventorySession = deviceHandle.InventoryControl.CreateSession())
			{
				using (var restriction = deviceHandle.CreateAccessRestrictionHandle())
				{
					if (!IsApplicationRunning())
					{
						if (restriction.SetLevel(HimAccessRestrictionLevelCn.DefaultNames))
						{
							write(inventorySession, restriction);
						}
						else
						{
							throw new InvalidOperationException("Cannot get restriction level");
						}
					}
					else
					{
						throw new InvalidOperationException("Cannot write while application is running");
					}
				}
			}
		}

		private bool IsHardwareUpToDate(IEnumerable<KeyValuePair<string, object>> values)
		{
			// True only when every address already reads back as its value. Equals on boxed values
			// also compares types, so Int32 5 and Int64 5 count as different and lead to a write.
			return !values.Any(value => !Equals(deviceHandle.InventoryControl.ReadParameterValue(value.Key), value.Value));
		}

		/// <summary>
		/// Asks for the state of every application and never stops early; the result is true if any
		/// of them reports Running.
		/// </summary>
		internal bool IsApplicationRunning()
		{
			var running = false;

			foreach (var applicationId in deviceHandle.ApplicationControl.GetAll())
			{
				var state = deviceHandle.ApplicationControl.GetInformation(applicationId).State;

				running = running || state == ApplicationState.Running;
			}

			return running;
		}

		/// <summary>
		/// Ends the update of multiple one way route configurations and writes them to hardware.
		/// </summary>
		public void EndUpdate()
		{
		}

		/// <summary>
		/// Reads value from the hardware to the device object
		/// </summary>
		/// <param name="position">Position in topology.</param>
		/// <param name="memory">Description of the memory to access.</param>
		public void ReadFromHardware(IHardwareObject position, IHardwareDescription memory)
		{
		}

		///<summary>
		///Reads value from the hardware to the device object
		///</summary>
		///<param name="config">Configuration to write value to.</param>
		///<param name="memory">Description of the memory to read.</param>
		public void ReadFromHardware(IHWObjectConfiguration config, IHardwareDescription memory)
		{
		}

		/// <summary>
		/// Write value to the device.
		/// </summary>
		/// <param name="position">Position in topology.</param>
		/// <param name="memory">Memory to access.</param>
		public void WriteToHardware(IHardwareObject position, IHardwareDescription memory)
		{
			// A direct cast, so a description that is not a HIL description throws
			// InvalidCastException before anything is checked.
			var hwDescription = (IHilHardwareDescription)memory;

            var values = new Dictionary<string, object>();
			values.Add(hwDescription.Address, hwDescription.Value);

            // The single address and value only feed the up-to-date check, and WriteParameter
            // performs the write and apply.
            Write(values, (session, restriction) => WriteParameter(session, memory, restriction));
		}

        private void WriteParameter(IInventorySession session, IHardwareDescription memory, IHimAccessRestrictionHandle restriction)
        {
            var hilHardwareDescription = memory as IHilHardwareDescription;
            if (hilHardwareDescription != null)
            {
                WriteParameterValue(session, restriction, hilHardwareDescription.Address, hilHardwareDescription.Value, hilHardwareDescription.DataType);
                // Applied straight after the single write, so each call commits exactly one
                // parameter.
                deviceHandle.InventoryControl.ApplyParameter(session, restriction, hilHardwareDescription.CommitAddress);
            }
        }

        ///<summary>
        ///Writes value from the configuration to the hardware
        ///</summary>
        ///<param name="config">Configuration to read value from.</param>
        ///<param name="memory">Description of the memory to write.</param>
        public void WriteToHardware(IHWObjectConfiguration config, IHardwareDescription memory)
		{
		}

		#region private methods

		private ILogger Logger
		{
			[DebuggerStepThrough]
			get { return logger; }
		}

		private void RegisterDataEvents()
		{
			// The DataEvent method is wrapped in a delegate and registered together with a
			// hardware constraint.
			topology.DataEventBroker.Register(new ValuesEventDelegate(DataEvent), new GenericHardwareConstraint());
		}

		internal void RegisterHardwareEvents()
		{
			// Hooks the loss of the device and starts listening for inventory changes; neither
			// happens until this is called.
			deviceHandle.OnSystemInaccessible += deviceHandle_OnSystemInaccessible;
			updateHandler.Connect();
		}

		private void deviceHandle_OnSystemInaccessible(object sender, EventArgs e)
		{
			// Unsubscribes itself first so that a repeated notification for this handle does not
			// run the teardown again.
			deviceHandle.OnSystemInaccessible -= deviceHandle_OnSystemInaccessible;

			updateHandler.Disconnect();

			topology.DataEventBroker.Unregister(new ValuesEventDelegate(DataEvent));

			if (Disconnected != null)
			{
				// Raised before the handle is cleared, so subscribers can still read DeviceHandle.
				// Afterwards HardwareAccessDenied returns true.
				Disconnected(this, new EventArgs());
			}
			deviceHandle = null;
		}

		private void FireTopologyChanged()
		{
			if (TopologyChanged != null)
			{
				TopologyChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		/// <summary>
		/// Merges a topology read from the device into the shared topology whenever the inventory
		/// status changes.
		/// </summary>
		private class InventoryUpdateHandler
		{
			private readonly HardwareAccess hardwareAccess;
			private readonly ITopologyBuilder builder;

			internal InventoryUpdateHandler(HardwareAccess hardwareAccess)
			{
				this.hardwareAccess = hardwareAccess;
				// Loads the topology builder by type name and attaches it to the shared topology,
				// which it later uses to remove elements.
				builder = AssemblyLoader.CreateObject<ITopologyBuilder>("torneTec.HostCoreServer.HWSystem.Frame.Builder.TopologyBuilder");
				builder.SetTopology(hardwareAccess.topology);
			}

			/// <summary>
			/// The handler is synchronized on this instance, so overlapping inventory events are
			/// processed one at a time.
			/// </summary>
			[MethodImpl(MethodImplOptions.Synchronized)]
			private void DeviceHandle_OnInventoryStatusChanged(object sender, InventoryEventArgs e)
			{
				((IDelayUpdatable)hardwareAccess.topology).BeginUpdate();
				try
				{
					var inventoryReader = SystemPlugin.CreateInventoryReader();
					var newTopology = inventoryReader.CreateTopology(hardwareAccess.deviceHandle);
					newTopology.InitializeStructure();

					// Removal, addition and value updates run in this order, and Sync follows so
					// that NAME parameters of the merged topology are pushed back. The finally
					// block always ends the delayed update, even when a step throws.
					RemoveElements(newTopology);
					AddMissingElements(newTopology);
					UpdateHWElements(newTopology);
					hardwareAccess.Sync();
					hardwareAccess.FireTopologyChanged();
					hardwareAccess.Logger.Debug("Inventory changed");
				}
				finally
				{
					((IDelayUpdatable)hardwareAccess.topology).EndUpdate();
				}
			}

			private void RemoveElements(ITopology newTopology)
			{
				foreach (var hwObject in GetMissing(hardwareAccess.topology, newTopology))
				{
					builder.Remove(hwObject.ModulePosition);
				}
			}

			private void AddMissingElements(ITopology newTopology)
			{
				foreach (var hwObject in GetMissing(newTopology, hardwareAccess.topology))
				{
					((IHWObjectCloneable)hwObject).Clone(hwObject.ModulePosition, hardwareAccess.topology);
				}

				// Recalculated once after all clones are added, not once per element.
				InitInternalWiringTask.RecalculateWiring(hardwareAccess.topology);
			}

			/// <summary>
			/// Returns the elements of the first topology whose module position has no object in
			/// the second. For example, positions {1,2,3} against {1,3} give the element at 2.
			/// </summary>
			private static IEnumerable<IHardwareObject> GetMissing(ITopology containsLess, ITopology containsMore)
			{
				return from obj in containsLess.GetElements()
					   select new { obj, hwObject = containsMore.GetHWObject(obj.ModulePosition) } into b
					   where b.hwObject == null
					   select b.obj;
			}

			private void UpdateHWElements(ITopology newTopology)
			{
				foreach (var hwObject in hardwareAccess.topology.GetElements())
				{
					var hwObjectNew = newTopology.GetHWObject(hwObject.ModulePosition);

					var id = hwObject.ModulePosition as SmartHilId;
					var newId = hwObjectNew.ModulePosition as SmartHilId;
					if (id != null && newId != null)
					{
						// Only the router and rack of an existing SmartHil identifier are copied,
						// so the position object itself is kept.
						id.Router = newId.Router;
						id.RackId = newId.RackId;
					}

					if (hwObjectNew != null)
					{
						Update(hwObject.Properties, hwObjectNew.Properties);
					}
				}
			}

			/// <summary>
			/// New values are added or overwritten. Child nodes of the new tree that have no
			/// counterpart with the same name are skipped, so the set of child nodes in the old
			/// tree never grows.
			/// </summary>
			private static void Update(INode oldNode, INode newNode)
			{
				foreach (IValue value in newNode.Values)
				{
					oldNode.AddOrUpdateValue(value.Name, value.Value, value.Unit);
				}

				foreach (INode node in newNode.Nodes)
				{
					INode oldChild;
					// Only update existing Node
					if (oldNode.TryGetNode(node.Name, out oldChild))
					{
						Update(oldChild, node);
					}
				}
			}

			internal void Connect()
			{
				// Connect and Disconnect both go through the current device handle, so Disconnect
				// must run while that handle is still set.
				hardwareAccess.deviceHandle.InventoryControl.OnInventoryStatusChanged += DeviceHandle_OnInventoryStatusChanged;
			}

			internal void Disconnect()
			{
				hardwareAccess.deviceHandle.InventoryControl.OnInventoryStatusChanged -= DeviceHandle_OnInventoryStatusChanged;
			}
		}
	}
}
