namespace Daltetia.Data.Providers
{
    using System.Collections.Generic;
    using System.Xml.Serialization;


    /// <summary>
    /// Emebds an <c>EntityId</c> instance into the list of <c>Types</c>, thereby exposing it to serialization
    /// </summary>
    [XmlInclude(typeof(EntityId))]
    [XmlInclude(typeof(XoverLowPassCurveParamsLogicalMap))]
    [XmlInclude(typeof(XoverHighPassCurveParamsLogicalMap))]
    [XmlInclude(typeof(LowShelfEqCurveParamsLogicalMap))]
    [XmlInclude(typeof(OutputFirEqCurveParamsLogicalMap))]
    [XmlInclude(typeof(HighShelfEqCurveParamsLogicalMap))]
    [XmlInclude(typeof(BellEqCurveParamsLogicalMap))]
    [XmlInclude(typeof(InputHighPassFilterEqCurveParamsLogicalMap))]
    [XmlInclude(typeof(FirHighShelfEqCurveParamsLogicalMap))]
    [XmlInclude(typeof(TmaxLimiterItemsLogicalMap))]
    [XmlInclude(typeof(XmaxLimiterItemsLogicalMap))]
    [XmlInclude(typeof(VxLimiterItemsLogicalMap))]
    public abstract class LogicalMapBase
    {
        /// <summary>
        /// Gets/sets an index key for identifying the curve fine filter config
        /// settings e.g along the lines of: Bell curve 1, 2, 3 or 4, 5, or lowshelf bypass linear, fixed etc
        /// </summary>
        [XmlAttribute("key")]
        public int Index { get; set; }

        /// <summary>
        /// Gets /sets the list of items associated with
        /// </summary>
        [XmlElement(ElementName = "item")] 
        public List<EntityId> Items { get; set; }


        /// <summary>
        /// Default ctor
        /// </summary>
        protected LogicalMapBase()
        {
            // Items starts empty, so a curve or limiter map with no "item" elements enumerates as
            // empty. A new derived map class also needs an XmlInclude on this class. Without it,
            // XML naming that type cannot be read into the EqCurves or LimiterItems lists.
            this.Items = new List<EntityId>();
        }
    }
}
