/*
 * Checks that rack and unit name pairs stay unique among topology elements whose module position
 * is a SmartHilId of type CN, or of type IocNetRouter with a DSNumber other than 2502. The
 * parameterless Check scans the whole topology, while the other Check applies pending UNITNAME or
 * RACKNAME changes to their owners and compares the resulting pairs with those of all other
 * elements. Both return an empty ValidationResult when topology is null or nothing clashes;
 * otherwise the failing result holds the main duplicate message plus one message per clashing
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.Hil.Checks
{
    /// <summary>
    /// Check unitname is unique for all devices
    /// </summary>
    public class UniqueUnitNameCheck : IValidator
    {
        private readonly ITopology topology;

        public UniqueUnitNameCheck(ITopology topology)
        {
            this.topology = topology;
        }

        /// <summary>
        /// Interface implementation
        /// </summary>
        /// <param name="parameters">changed parameters</param>
        /// <returns>validation result</returns>
        public ValidationResult Check(IEnumerable<Change> parameters)
        {
            Change unitname = parameters.Where(
                x => "UNITNAME".Equals(x.Path)).FirstOrDefault();
            Change rackname = parameters.Where(
                x => "RACKNAME".Equals(x.Path)).FirstOrDefault();

            if (null != unitname || null != rackname)
            {
                // Either change may be null here; GetOwners drops null changes and GetUpdateName
                // leaves names untouched for them.
                return CheckDuplicates(unitname, rackname, GetUpdateName);
            }
            return new ValidationResult();
        }

        /// <summary>
        /// Renames only when the element still carries the old value, e.g. rack change "R1" to "R2"
        /// maps "R1" to "R2" but leaves "R3" as is.
        /// </summary>
        private static string GetUpdateName(Change change, string name)
        {
            return null != change && name == (string)change.OldValue ? (string)change.NewValue : name;
        }

        /// <summary>
        /// Interface implementation
        /// </summary>
        /// <returns>validation result</returns>
        public ValidationResult Check()
        {
            if (null == topology) return new ValidationResult();

            // Grouping by the anonymous RackId and UnitId pair compares by value, so two elements
            // in rack "R1" with unit "U1" fall into one group.
            var list =
                topology.GetElements(null).
                Select(unchanged => new { unchanged, id = unchanged.ModulePosition as SmartHilId }).
                // we allow the IOCNETROUTER and the CN have the same unit name.
                Where(b => null != b.id &&
                    (b.id.ModuleType == "CN" ||
                    (b.id.ModuleType == "IocNetRouter" && b.id.DSNumber != 2502))).
                      GroupBy(b => new { b.id.RackId, b.id.UnitId }, b => b.unchanged).
                Where(names => names.Count() > 1);

            if (0 != list.Count())
            {

                ErrorMessage[] errors = {
                    new ErrorMessage(Message.DuplicateUnitNameMain)};

                // Each placeholder in the per-pair message is replaced, ${unitname} with UnitId
                // and ${rackname} with RackId, after the main message.
                return new ValidationResult(false,
                                            errors.Union(list.Select(x => new ErrorMessage(
                                Message.UnitNameSingles.Replace("${unitname}",
                                x.Key.UnitId).
                                Replace("${rackname}", x.Key.RackId)))).Cast<BaseMessage>().ToList());
            }

            return new ValidationResult();
        }


        private ValidationResult CheckDuplicates(Change unitChange, Change rackChange,
            Func<Change, string, string> updateName)
        {
            if (null == topology) return new ValidationResult();

            // ToList keeps the owner set fixed, since it is enumerated again by both Except and
            // the projection below.
            IEnumerable<IHardwareObject> changeOwners =
                GetOwners(new Change[] { unitChange, rackChange }).ToList();

            // Owners of the changes are removed first, so an element is never compared against its
            // own old name.
            var restUnitNames =
                topology.GetElements(null).Except(changeOwners)
                .Select(unchanged => new { unchanged, id = unchanged.ModulePosition as SmartHilId }).
                Where(b => null != b.id &&
                    (b.id.ModuleType == "CN" ||
                    (b.id.ModuleType == "IocNetRouter" && b.id.DSNumber != 2502))).
                Select(b => new { b.id.RackId, b.id.UnitId });

            // Owners are not filtered by module type here, only by having a SmartHilId position.
            var changedUnitNames = changeOwners.Select(
                    owner => new { owner, id = owner.ModulePosition as SmartHilId })
                    .Where(b => null != b.id)
                    .Select(b => new {
                            RackId = updateName(rackChange, b.id.RackId),
                            UnitId = updateName(unitChange, b.id.UnitId) });

            // Both projections yield the same anonymous type of RackId and UnitId, so Intersect
            // matches pairs by value and returns each clash once.
            var list = restUnitNames.Intersect(changedUnitNames);

            if (0 != list.Count())
            {

                ErrorMessage[] errors = {
                    new ErrorMessage(Message.DuplicateUnitNameMain)};

                return new ValidationResult(false, errors.Union(list.Select(x => new ErrorMessage(
                                Message.UnitNameSingles.Replace("${unitname}",
                                x.UnitId).
                                Replace("${rackname}", x.RackId)))).Cast<BaseMessage>());
            }

            return new ValidationResult();
        }


        private static IEnumerable<IHardwareObject> GetOwners(IEnumerable<Change> changes)
        {
            // Only non-null changes contribute an owner.
            return changes.Where(change => null != change).Select(change => change.Owner);
        }
    }
}
