/*
 * Picks the four required special entities out of a layout's entities and packs them into a
 * SpecialEntitiesResult. They are the first GetAll, GetAllModule, IdenticalObjectAssignToAll and
 * OverlayFlush found. It checks for them in that order and throws DeviceCompositionException, with
 * a different resource message for each kind, at the first one that is missing.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    [Export(typeof(SpecialEntitiesParser))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SpecialEntitiesParser
    {
        public SpecialEntitiesResult Parse(IEnumerable<EntityBase> items)
        {
            // The input is read once into a list, because it is scanned four times.
            var itemsList = items.ToList();

            // Only the first entity of each type is used; later ones of the same type are ignored.
            GetAll layer0Retriever = itemsList.OfType<GetAll>().FirstOrDefault();

            if (layer0Retriever == null)
            {
                throw new DeviceCompositionException(Resources.ExMsg1);
            }

            GetAllModule groupLayerRetriever = itemsList.OfType<GetAllModule>().FirstOrDefault();

            if (groupLayerRetriever == null)
            {
                throw new DeviceCompositionException(Resources.ExMsg2);
            }


            IdenticalObjectAssignToAll assignToAll = itemsList.OfType<IdenticalObjectAssignToAll>().FirstOrDefault();

            if (assignToAll == null)
            {
                throw new DeviceCompositionException(Resources.ExMsg3);
            }

            OverlayFlush overlayFlusher = itemsList.OfType<OverlayFlush>().FirstOrDefault();

            if (overlayFlusher == null)
            {
                throw new DeviceCompositionException(Resources.ExMsg4);
            }



            return new SpecialEntitiesResult(layer0Retriever, groupLayerRetriever, assignToAll, overlayFlusher);
        }
    }
}
