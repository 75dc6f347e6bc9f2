/*
 * Base for curve parameter sets, holding a title and an index.
 */
namespace Daltetia.Host.Infrastructure.Providers
{

   
    public abstract class GroupCurveParamsBase
    {
        public string Title { get; set; }

        public int Index { get; internal set;}
    }

}
