/*
 * Fails a batch of changes when any change targets the subclass's Path with a null or empty new
 * value. Subclasses supply only Path and the DisplayName used in the error.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.Hil.Checks
{
    public abstract class EmptyNameCheckBase : IValidator
    {
        protected abstract string DisplayName { get; }
        protected abstract string Path { get; }

        public ValidationResult Check(IEnumerable<Change> parameters)
        {
            // Only null or an exactly empty string fails; a whitespace value passes.
            if (parameters.Any(parameter => parameter.Path == Path && (parameter.NewValue == null || string.Empty.Equals(parameter.NewValue))))
            {
                return new ValidationResult(false, new ErrorMessage(Message.EmptyName.Replace("${name}", DisplayName)));
            }
            return new ValidationResult();
        }
    }
}
