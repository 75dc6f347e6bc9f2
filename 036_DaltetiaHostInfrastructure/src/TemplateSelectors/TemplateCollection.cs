/*
 * Non-generic list of Template entries, so XAML can create and fill one.
 */
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.TemplateSelectors
{
    public sealed class TemplateCollection : List<Template>
    {
    }
}
