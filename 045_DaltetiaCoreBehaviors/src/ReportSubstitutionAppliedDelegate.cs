/*
 * Callback signature reporting the selected quantised value together with the raw double that was
 * provided.
 */
using Daltetia.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace Daltetia.Core.Behaviors
{
    public delegate void ReportSubstitutionAppliedDelegate(IQuantisedDoubleValue selectedValue, double providedValue);
}
