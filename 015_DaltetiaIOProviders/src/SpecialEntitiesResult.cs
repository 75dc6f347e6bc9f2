/*
 * Holds the four special entities found in a layout. Each getter-only property is set once, in the
 * constructor.
 */
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    internal sealed class SpecialEntitiesResult
    {
        public GetAll GetLayer0
        {
            get;
        }

        public GetAllModule GetGroupLayer
        {
            get;
        }

        public IdenticalObjectAssignToAll AssignToAll
        {
            get;
        }

        public OverlayFlush OverlayFlusher
        {
            get;
        }

        /// <summary>
        /// Each call builds a new list in a fixed order: GetLayer0, GetGroupLayer, AssignToAll,
        /// OverlayFlusher. The constructor does not check for nulls, but SpecialEntitiesParser
        /// never passes one.
        /// </summary>
        public List<EntityBase> ToList() => new List<EntityBase>{ GetLayer0, GetGroupLayer, AssignToAll, OverlayFlusher    };

        public SpecialEntitiesResult(GetAll getAll, GetAllModule getGroupLayer, IdenticalObjectAssignToAll assignToAll, OverlayFlush overlayFlusher)
        {
            GetLayer0 = getAll;
            GetGroupLayer = getGroupLayer;
            AssignToAll = assignToAll;
            OverlayFlusher = overlayFlusher;
        }
    }
}
