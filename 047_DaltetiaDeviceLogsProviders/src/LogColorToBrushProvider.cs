/*
 * Maps each log entity type to a line brush and a faint fill brush for charts. The constructor
 * builds all six entries once, and both Fetch overloads look up that fixed table by type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    [Export(typeof(ILogColorsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LogColorToBrushProvider : ILogColorsProvider
    {
        private Dictionary<Type, ILogColors> _colors;

        public ILogColors Fetch<T>()
        {
            // This looks up the exact type argument. A type not in the table throws
            // KeyNotFoundException.
            return _colors[typeof(T)];
        }

        public ILogColors Fetch(EntityBase entity)
        {
            // Uses the entity's runtime type, so a subclass of a listed log type is not found and
            // throws.
            return _colors[entity.GetType()];
        }

        public LogColorToBrushProvider()
        {
            var setup = new Func<Type, Brush, double, Member>((type, color, opacity) =>
            {
                // The static Brushes values are frozen, so the opacity is set on a clone. The line
                // brush stays the original at full opacity, while the fill is a copy at 0.05.
                var opacityColor = color.Clone();
                opacityColor.Opacity = opacity;
                return new Member { LineColor = color, FillColor = opacityColor, Entity = type };
            });
            var current = setup(typeof(AmpCurrentLog), Brushes.Green, 0.05);
            var impedance = setup(typeof(DriverImpedanceLog), Brushes.DodgerBlue, 0.05);
            var protection = setup(typeof(AmpProtectLog), Brushes.Red, 0.05);
            var temperature = setup(typeof(TemperatureLog), Brushes.Red, 0.05);
            var supply = setup(typeof(SupplyLog), Brushes.DodgerBlue, 0.05);
            var curPow = setup(typeof(SupplyCurrentLog), Brushes.Green, 0.05);

            // Each key is a distinct type, so the initializer adds six entries without a
            // duplicate-key failure. Some types share a colour, such as AmpProtectLog and
            // TemperatureLog, which are both red.
            _colors = new Dictionary<Type, ILogColors>()
            {
                { current.Entity, current },
                { impedance.Entity, impedance},
                { protection.Entity, protection},
                { temperature.Entity, temperature},
                { supply.Entity, supply},
                { curPow.Entity, curPow},
            };
        }

        internal class Member : ILogColors
        {
            public Brush LineColor { get; internal set; }

            public Brush FillColor { get; internal set; }

            public Type Entity { get; internal set; }
        }
    }
}
