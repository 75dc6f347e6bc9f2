/*
 * Picks out the four control entities that every device layout must contain: get all, get module,
 * assign to all identical objects, and overlay flush. Parse reads the items once, takes the first
 * entity of each type, and throws DeviceCompositionException with a type-specific message for the
 * first missing type, checked in that fixed order. It returns the four entities in a
 * SpecialEntitiesResult, whose ToList hands them on in the same order.
 */
using Daltetia.Data;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    [Export(typeof(SpecialEntitiesParser))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SpecialEntitiesParser
    {
        public SpecialEntitiesResult Parse(IEnumerable<EntityBase> items)
        {
            // The input is materialized once, so a lazy sequence is not enumerated four times.
            var entities = items.ToList();
            var getAll = entities.OfType<GetAll>().FirstOrDefault();
            if (getAll == null)
                throw new DeviceCompositionException(Resources.ExMsg1);
            var getGroupLayer = entities.OfType<GetAllModule>().FirstOrDefault();
            if (getGroupLayer == null)
                throw new DeviceCompositionException(Resources.ExMsg2);
            var assignToAll = entities.OfType<IdenticalObjectAssignToAll>().FirstOrDefault();
            if (assignToAll == null)
                throw new DeviceCompositionException(Resources.ExMsg3);
            var flusher = entities.OfType<OverlayFlush>().FirstOrDefault();
            if (flusher == null)
                throw new DeviceCompositionException(Resources.ExMsg4);
            return new SpecialEntitiesResult(getAll, getGroupLayer, assignToAll, flusher);
        }
    }

    /// <summary>
    /// The constructor does not check for null, so all four properties are non-null only when the
    /// result comes from Parse.
    /// </summary>
    internal sealed class SpecialEntitiesResult
    {
        public GetAll GetLayer0 { get; }
        public GetAllModule GetGroupLayer { get; }
        public IdenticalObjectAssignToAll AssignToAll { get; }
        public OverlayFlush OverlayFlusher { get; }

        /// <summary>
        /// Each call builds a new list, so changes made to it do not affect this result.
        /// </summary>
        public List<EntityBase> ToList() => new List<EntityBase>
        {
            GetLayer0, GetGroupLayer, AssignToAll, OverlayFlusher
        };

        public SpecialEntitiesResult(GetAll getAll, GetAllModule getGroupLayer, IdenticalObjectAssignToAll assignToAll,
            OverlayFlush overlayFlusher)
        {
            GetLayer0 = getAll;
            GetGroupLayer = getGroupLayer;
            AssignToAll = assignToAll;
            OverlayFlusher = overlayFlusher;
        }
    }
}
