namespace torneTec.HostCoreServer.HWSystem.HWLib.SmartHil
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using torneTec.HostCoreServer.AssemblyLoad;
  using torneTec.HostCoreServer.HWSystem.Frame;
  using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;

  /// <summary>
  /// Offline loader backed by static state. The file index is built once per AppDomain, and the
  /// object list is built on the first GetAllObjects call and reused after that.
  /// </summary>
  internal class InventoryLoad : IOfflineLoader
  {
    /// <summary>
    /// List of DSxxxx converted to file location to load data from.
    /// </summary>
    private static readonly List<KeyValuePair<string, string>> availableItems = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Flag indicating if the inventory directory exists. If not then this loader does not work and is disabled.
    /// </summary>
    private static readonly bool directoryExists;

    /// <summary>
    /// Path to the inventory files (.ibin)
    /// </summary>
    private static readonly string inventoryPath = ProductEnvironment.GetInstallationSetDirectory(new string[] { "SCALEXIO\\Inventory" }).FullName;

    /// <summary>
    /// contains words for file mismatches
    /// </summary>
    private static readonly string[] MismatchPattern = new string[] { "flashdef", "2510" };

    /// <summary>
    /// The reader which does the work to to load the inventory information. 
    /// </summary>
    private static IInventoryReader reader;

    /// <summary>
    /// Regular expression object which contens the search patterns to find the DSnumber.
    /// </summary>
    private static readonly Regex Regex = new Regex("DS[0-9][0-9][0-9][0-9]");

    private static List<IHardwareObject> allObjects;

    /// <summary>
    /// Initializes static members of the <see cref="InventoryLoad"/> class. 
    /// </summary>
    static InventoryLoad()
    {
      // Evaluated before the reader is created. CanLoad needs both values, so a missing directory
      // disables every load path without throwing.
      directoryExists = Directory.Exists(inventoryPath);
      CreateInventoryReader();
      if (CanLoad)
      {
        foreach (string file in Directory.GetFiles(inventoryPath, "*.ibin"))
        {
          // A file is kept unless its name contains every entry of MismatchPattern.
          if (Array.Exists(MismatchPattern, item => !file.Contains(item)))
          {
            string dsNumber = GetDsNumber(file);
            // Files without a DSnnnn name are still indexed, under an empty key. Several files can
            // share one key.
            availableItems.Add(new KeyValuePair<string, string>(dsNumber, file));
          }
        }
      }
    }

    /// <summary>
    /// Loads all HW objects which can be created from the Inventory files in the specified inventory directory. 
    /// </summary>
    /// <returns>The hardware objects which can be created from the inventory files.</returns>
    public IList<IHardwareObject> GetAllObjects()
    {
      // Built once and cached. Later calls return the same list instance, so callers see any
      // changes made to it by others.
      if (allObjects == null)
      {
        allObjects = new List<IHardwareObject>();
        if (CanLoad)
        {
          foreach (KeyValuePair<string, string> item in availableItems)
          {
            try
            {
              // Each file is loaded on its own, so a failing file drops only its own objects.
              // Because CreateHardwareObject is lazy, a failure partway through keeps the objects
              // yielded before it.
              allObjects.AddRange(CreateHardwareObject(item.Value));
            }
            catch (Exception)
            {
              // ignore
            }
          }

          // When no 2680 router was loaded, one is cloned from the 2551 router at position
          // 1,1,1,1,1. If neither exists, nothing is added.
          if (!allObjects.Any(x => x.ModulePosition.ModuleType == "IocNetRouter" && x.ModulePosition.DSNumber == 2680))
          {
            var originalInterface = allObjects.Where(x => x.ModulePosition.ModuleType == "IocNetRouter" && x.ModulePosition.DSNumber == 2551).FirstOrDefault();
            if (originalInterface != null)
            {
              allObjects.Add(((IHWObjectCloneable)originalInterface).Clone(new ModulePosition(1, 1, 1, 1, 1, 2680, "IocNetRouter"), null));
            }
          }
        }

        // Also runs when CanLoad is false, so the cached list is always filtered.
        RemoveIncorrectObject(allObjects);
      }

      return allObjects;
    }

    /// <summary>
    /// Loads and creates hardware object for a given entry in mapping table.
    /// </summary>
    /// <param name="dsNumber">Dsnumber to create object.</param>
    /// <returns>The IHardwareObject converted from entry.</returns>
    public IList<IHardwareObject> GetObjectByDsNumber(string dsNumber)
    {
      var result = new List<IHardwareObject>();
      if (CanLoad)
      {
        try
        {
          // With duplicate keys, the last matching file in index order wins.
          string file = GetFileForDsNumber(dsNumber);
          if (!string.IsNullOrEmpty(file))
          {
            result.AddRange(CreateHardwareObject(file));
          }
        }
        catch (Exception)
        {
          // ignore
        }
      }

      RemoveIncorrectObject(result);
      return result;
    }

    private static IEnumerable<IHardwareObject> CreateHardwareObject(string filename)
    {
      // Deferred iterator: the reader runs only when the caller enumerates, so exceptions surface
      // inside the callers' try blocks.
      foreach (var hardwareObject in reader.CreateHardwareObjects(filename))
      {
        ((IRunTask)hardwareObject).Run("Init.TranslatorDomain");
        IValue rackValue;
        if (hardwareObject.Properties.TryGetValue("RACKNAME", out rackValue))
        {
          // The rack name is cleared so offline objects carry no rack assignment.
          rackValue.SetValue(string.Empty);
        }

        yield return hardwareObject;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance of InventoryLoad can load. 
    /// This requires a available Inventory path and a valid reader. 
    /// </summary>
    private static bool CanLoad
    {
      get { return directoryExists && reader != null; }
    }

    /// <summary>
    /// Tries to create a reader object using Reflection.
    /// </summary>
    private static void CreateInventoryReader()
    {
      try
      {
        // Any failure leaves reader null, which makes CanLoad false for the lifetime of the class.
        reader = AssemblyLoader.CreateObject<IInventoryReader>("torneTec.HostCoreServer.HWSystem.Hil.Inventory.InventoryReader");
      }
      catch (Exception)
      {
        // ignore
      }
    }

    /// <summary>
    /// Removes all invalid objects from a list of hardware objects. 
    /// </summary>
    /// <param name="result">The result to remove objects from.</param>
    private static void RemoveIncorrectObject(List<IHardwareObject> result)
    {
      // Objects whose module type is "Failed" are discarded together with null entries.
      result.RemoveAll(item => item == null || item.ModulePosition.ModuleType == "Failed");
    }

    /// <summary>
    /// Get the DSnumber via regular expression search.
    /// </summary>
    /// <param name="file">The file path and name.</param>
    /// <returns>Contents of DSnnnn.</returns>
    private static string GetDsNumber(string file)
    {
      string fileNameWithoutPath = Path.GetFileName(file);

      string dsnumber = string.Empty;
      Match m = Regex.Match(fileNameWithoutPath);
      if (m.Success)
      {
        // Drops the "DS" prefix. For example, "xDS2680y.ibin" gives "2680". Only the first match
        // counts.
        dsnumber = m.Value.Substring(2);
      }

      return dsnumber;
    }

    private static string GetFileForDsNumber(string dsNumber)
    {
      string result = null;
      foreach (KeyValuePair<string, string> pair in availableItems.Where(pair => pair.Key == dsNumber))
      {
        result = pair.Value;
      }

      return result;
    }
  }
}
