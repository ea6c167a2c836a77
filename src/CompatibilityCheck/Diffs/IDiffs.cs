using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs
{
    /// <summary>
    /// Collects the differences of one hardware object and creates the diffs of its children.
    /// </summary>
    public interface IHardwareObjectDiff : IHWObjectResult
    {
        bool HasDifference { get; }
        IBoardDiff CreateBoardDiff(IIONode board);
        IHardwareObjectDiff CreateHWObjectDiff(IHardwareObject hwObject);
        void SetMissing();
    }

    /// <summary>
    /// Collects the differences of one board and creates the diffs of its channels.
    /// </summary>
    public interface IBoardDiff : IHardwareObjectDiff, IBoardResult
    {
        IChannelDiff CreateChannelDiff(IIOChannel channel);
    }

    /// <summary>
    /// Collects the differences of one channel and creates the diffs of its signals.
    /// </summary>
    public interface IChannelDiff
    {
        ISignalDiff CreateSignalDiff(string name);
    }

    /// <summary>
    /// Sorts the connector pins of one signal into identical, missing and added.
    /// </summary>
    public interface ISignalDiff
    {
        string Name { get; }
        bool HasDifference { get; }
        void Identical(string signal);
        void Missing(string signal);
        void Added(string signal);
    }

    /// <summary>
    /// Records parameters added, missing or changed.
    /// </summary>
    public interface IParameterDiff
    {
        void AddChanged(string name, object reference, object newValue);
        void AddMissing(string name, object value);
        void AddAdded(string name, object value);
    }

    /// <summary>
    /// A parameter that only the compared object has.
    /// </summary>
    public class NewParameter
    {
        public NewParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>
    /// A parameter that only the reference object has.
    /// </summary>
    public class MissingParameter
    {
        public MissingParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>
    /// A parameter whose reference value differs from the changed value.
    /// </summary>
    public class ChangedParameter
    {
        public ChangedParameter(string name, object value, object changedValue)
        {
            Name = name;
            Value = value;
            ChangedValue = changedValue;
        }

        public string Name { get; }
        public object Value { get; }
        public object ChangedValue { get; }
    }
}
