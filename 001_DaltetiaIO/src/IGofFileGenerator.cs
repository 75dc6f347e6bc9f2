/*
 * Builds Gof file contents as a string from a collection of entities.
 */
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IGofFileGenerator
    {
        string Create(IEnumerable<EntityBase> entities);
    }
}
