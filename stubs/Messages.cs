// Stand-in for the host's message handling (torneTec.Common.MessageHandler) and its message manager.
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.MessageHandler
{
    public enum Severity
    {
        Info,
        Warning,
        Error
    }

    [Flags]
    public enum DialogFormat
    {
        None = 0,
        MsgCode = 1,
        Description = 2,
        NewLinesMedium = 4,
        ShortMessageAndMessageBox = 8
    }

    public class BaseMessage
    {
        private readonly List<object> parameters = new List<object>();

        public BaseMessage(Severity severity)
        {
            Severity = severity;
        }

        public Severity Severity { get; }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public DialogFormat DialogFormat { get; set; }
        public string Text { get; protected set; }
        public IList<object> Parameters => parameters.AsReadOnly();

        public void AddParameter(object parameter)
        {
            parameters.Add(parameter);
        }

        public override string ToString()
        {
            var code = string.Format("{0} {1} {2}/{3}/{4}", Severity, ModuleName, MainModuleNumber, SubModuleNumber, MessageCode);
            return (code + " " + (Text ?? string.Join("; ", parameters))).Trim();
        }
    }

    /// <summary>A plain text message, turned into a <see cref="BaseMessage"/> by <see cref="DefaultBaseMessage.Convert"/>.</summary>
    public class TextMessage
    {
        protected TextMessage(Severity severity, string text)
        {
            Severity = severity;
            Text = text;
        }

        public Severity Severity { get; }
        public string Text { get; }
    }

    public class WarningMessage : TextMessage
    {
        public WarningMessage(string text) : base(Severity.Warning, text) { }
    }

    public class InfoMessage : TextMessage
    {
        public InfoMessage(string text) : base(Severity.Info, text) { }
    }

    public class DefaultBaseMessage : BaseMessage
    {
        private DefaultBaseMessage(TextMessage message) : base(message.Severity)
        {
            Text = message.Text;
        }

        public static BaseMessage Convert(TextMessage message)
        {
            return new DefaultBaseMessage(message);
        }
    }
}

namespace torneTec.HostCoreServer.HWSystem.Messages
{
    using torneTec.Common.MessageHandler;

    public class MessageManager
    {
        /// <summary>Raised for every message submitted; the host shows them to the user.</summary>
        public event Action<BaseMessage> Submitted;

        public void Submit(BaseMessage message)
        {
            Submitted?.Invoke(message);
        }

        public void SubmitInfo(string text)
        {
            Submit(DefaultBaseMessage.Convert(new InfoMessage(text)));
        }
    }

    public static class MessageFactory
    {
        public static MessageManager MessageManager { get; } = new MessageManager();
    }
}

namespace torneTec.HostCoreServer.HWSystem.Log
{
    public interface ILogger
    {
        void Debug(string message);
        void DebugFormat(string format, params object[] args);
        void Warn(string message);
    }

    /// <summary>Writes to the trace listeners.</summary>
    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type type)
        {
            return new TraceLogger(type.Name);
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(string name)
            {
                this.name = name;
            }

            public void Debug(string message) => System.Diagnostics.Trace.WriteLine(message, name);
            public void DebugFormat(string format, params object[] args) => Debug(string.Format(format, args));
            public void Warn(string message) => System.Diagnostics.Trace.TraceWarning(name + ": " + message);
        }
    }
}

namespace torneTec.HostCoreServer.DeviceListProvider
{
    /// <summary>Receives the differences a compatibility check finds.</summary>
    public interface ITopologyComparer
    {
        void AddDifference(string name, params object[] parameters);
        void CloseMatch(string elementId);
        void CloseMissing(string elementId);
        void OpenMatch(string elementId);
        void OpenMissing(string elementId);
    }
}

namespace torneTec.HostCoreServer
{
    /// <summary>Folders of the installed product. The environment variable SMARTHIL_INSTALLATION_DIR sets the installation folder; without it the program's folder is used.</summary>
    public static class ProductEnvironment
    {
        public static System.IO.DirectoryInfo GetInstallationSetDirectory(string[] parts)
        {
            var root = Environment.GetEnvironmentVariable("SMARTHIL_INSTALLATION_DIR") ?? AppContext.BaseDirectory;
            return new System.IO.DirectoryInfo(System.IO.Path.Combine(new[] { root }.Concat(parts.Select(p => p.Replace('\\', System.IO.Path.DirectorySeparatorChar))).ToArray()));
        }
    }
}

namespace torneTec.HostCoreServer.HWSystem.Extension
{
    public static class EnumerableExtension
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
