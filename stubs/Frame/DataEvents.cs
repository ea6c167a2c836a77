// Stand-in for the host framework (HWSystem.Frame): the data event broker of a topology, its
// validators and its handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public class Change
    {
        public Change(IHardwareObject owner, string path, object oldValue, object newValue)
        {
            Owner = owner;
            Path = path;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IHardwareObject Owner { get; }
        public string Path { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class ValidationResult
    {
        public ValidationResult() : this(true)
        {
        }

        public ValidationResult(bool success, params BaseMessage[] messages) : this(success, (IEnumerable<BaseMessage>)messages)
        {
        }

        public ValidationResult(bool success, IEnumerable<BaseMessage> messages)
        {
            Success = success;
            Messages = messages.ToList();
        }

        public bool Success { get; }
        public IList<BaseMessage> Messages { get; }
    }

    public interface IValidator
    {
        ValidationResult Check(IEnumerable<Change> parameters);
    }

    public interface IDataEventConstraint
    {
        bool Match(IValue value);
        bool Match(IDataEventConstraint constraint);
    }

    public class ValuesModifiedEventArgs : EventArgs, IEnumerable<IValue>
    {
        public ValuesModifiedEventArgs(IEnumerable<KeyValuePair<IValue, object>> values)
        {
            Values = values.ToList();
        }

        /// <summary>Each changed value with its old value.</summary>
        public IEnumerable<KeyValuePair<IValue, object>> Values { get; }

        public IEnumerator<IValue> GetEnumerator() => Values.Select(v => v.Key).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public delegate void ValuesEventDelegate(ValuesModifiedEventArgs args);

    public interface IDataEventBroker
    {
        void Register(IValidator validator);
        void Register(ValuesEventDelegate handler, IDataEventConstraint constraint);
        void Unregister(ValuesEventDelegate handler);
    }

    public class DataEventBroker : IDataEventBroker
    {
        private readonly List<IValidator> validators = new List<IValidator>();
        private readonly List<KeyValuePair<ValuesEventDelegate, IDataEventConstraint>> handlers = new List<KeyValuePair<ValuesEventDelegate, IDataEventConstraint>>();
        private readonly List<KeyValuePair<IValue, object>> delayed = new List<KeyValuePair<IValue, object>>();
        private int delay;

        /// <summary>While above 0 the plug-in's own tasks run, and their changes are not checked.</summary>
        internal int RunningTasks { get; set; }

        public void Register(IValidator validator)
        {
            validators.Add(validator);
        }

        public void Register(ValuesEventDelegate handler, IDataEventConstraint constraint)
        {
            handlers.Add(new KeyValuePair<ValuesEventDelegate, IDataEventConstraint>(handler, constraint));
        }

        public void Unregister(ValuesEventDelegate handler)
        {
            handlers.RemoveAll(h => h.Key.Equals(handler));
        }

        /// <summary>Runs every validator; a failed check refuses the change and submits its messages.</summary>
        internal bool Validate(Change change)
        {
            if (RunningTasks > 0)
            {
                return true;
            }
            foreach (var validator in validators.ToList())
            {
                var result = validator.Check(new[] { change });
                if (!result.Success)
                {
                    foreach (var message in result.Messages)
                    {
                        MessageFactory.MessageManager.Submit(message);
                    }
                    return false;
                }
            }
            return true;
        }

        internal void Notify(IValue value, object oldValue)
        {
            delayed.Add(new KeyValuePair<IValue, object>(value, oldValue));
            if (delay == 0)
            {
                Flush();
            }
        }

        internal void BeginUpdate()
        {
            delay++;
        }

        internal void EndUpdate()
        {
            if (--delay == 0)
            {
                Flush();
            }
        }

        /// <summary>Hands the changed values to each handler whose constraint matches them.</summary>
        private void Flush()
        {
            while (delayed.Count > 0)
            {
                var values = delayed.ToList();
                delayed.Clear();
                foreach (var handler in handlers.ToList())
                {
                    var matching = values.Where(v => handler.Value.Match(v.Key)).ToList();
                    if (matching.Count > 0 && handlers.Contains(handler))
                    {
                        handler.Key(new ValuesModifiedEventArgs(matching));
                    }
                }
            }
        }
    }
}
