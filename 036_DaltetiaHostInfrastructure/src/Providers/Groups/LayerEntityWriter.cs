/*
 * Writes a value in units to a layer entity. If the stored value differs, the new value goes
 * through the parameter map. If it is unchanged and force is set, the same value is pushed again
 * through the entity's outbound binding. The result tells whether anything was written or pushed.
 */
using System;

using Daltetia.Data;
using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal static class LayerEntityWriter
    {
        public static bool Write(EntityBase entity, double units, bool force = true)
        {
            double current = OverlayParamMap.ReadUnits(entity);
            // Values within 1e-9 of each other count as equal, so a tiny rounding gap does not
            // cause a write.
            if (System.Math.Abs(current - units) > 1e-9)
            {
                OverlayParamMap.WriteUnits(entity, units);
                return true;
            }

            // With force false, an unchanged value returns false and nothing is sent.
            return force && Force(entity, units);
        }

        private static bool Force(EntityBase entity, double units)
        {
            // The callback handed to every Parse call ignores its argument.
            Action<short> dummy = _ => { };
            switch (entity.OutboundBinding)
            {
                case OutboundBindingDecibels db:
                    db.Parse(units, entity.ObjectNumber, entity.MethodNumber, entity.MethodDataType, entity.LayerNumber, dummy);
                    return true;
                case OutboundBindingLog ol:
                    ol.Parse(units, entity.ObjectNumber, entity.MethodNumber, entity.MethodDataType, entity.LayerNumber, dummy);
                    return true;
                case OutboundBindingkHz kh:
                    kh.Parse(units, entity.ObjectNumber, entity.MethodNumber, entity.MethodDataType, entity.LayerNumber, dummy);
                    return true;
                case OutboundBindingBool ob:
                    // Bool bindings treat any nonzero value as true.
                    ob.Parse(units != 0.0, entity.ObjectNumber, entity.MethodNumber, entity.MethodDataType, entity.LayerNumber, dummy);
                    return true;
                case OutboundBindingScalarConvNone scalar:
                    // Scalar bindings get the value rounded to an integer, so 2.6 becomes 3.
                    scalar.Parse((int)System.Math.Round(units), entity.ObjectNumber, entity.MethodNumber, entity.MethodDataType, entity.LayerNumber, dummy);
                    return true;
            }

            // Binding types not matched above return false and nothing is pushed.
            return false;
        }
    }
}
