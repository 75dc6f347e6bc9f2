/*
 * Defines MEF export attributes that carry device-feature metadata, so importers can filter
 * exported features by supported model, interface number range, display order and either Dante
 * support or limiter kind. Both export attributes check their arguments in the constructor, so a
 * bad declaration fails when the attribute is read. A third attribute tags enum fields with a
 * device architecture.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Branding;
namespace Daltetia.Host.Infrastructure.IoC {
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    [DebuggerStepThrough]
    public class ExportDeviceFeatureAttribute : ExportAttribute, IExportDeviceFeatureMetadata {
        /// <summary>
        /// Kept free of duplicates by the constructor.
        /// </summary>
        private readonly SupportedModelTypes[] _supportedModels;
        private readonly int _minInterfaceNo;
        private readonly int _maxInterfaceNo;
        private readonly int _displayOrder;
        private readonly DanteSupport _danteSupport;
        public SupportedModelTypes[] SupportedModels => _supportedModels;
        public int MinInterfaceNo => _minInterfaceNo;
        public int MaxInterfaceNo => _maxInterfaceNo;
        public int DisplayOrder => _displayOrder;
        public DanteSupport DanteSupport => _danteSupport;

        /// <summary>
        /// The short form covers every interface number, 1 to int.MaxValue, and marks the feature
        /// as DanteIndependent.
        /// </summary>
        public ExportDeviceFeatureAttribute(Type contract, int displayOrder, params SupportedModelTypes[] supportedModels) : this(contract, 1, int.MaxValue, displayOrder, DanteSupport.DanteIndependent, supportedModels) { }
        public ExportDeviceFeatureAttribute(Type contract, int minInterfaceNo, int maxInterfaceNo, int displayOrder, DanteSupport danteSupport, params SupportedModelTypes[] supportedModels) : base(contract) {
            // At least one model is required; an empty list throws before anything is stored.
            if(supportedModels.Length == 0) throw new ArgumentException();
            // Duplicates are dropped with order kept, so models A, B, A are stored as A, B.
            _supportedModels = supportedModels.Distinct().ToArray();
            // Both bounds must be positive and min no greater than max: 2..5 passes, 5..2 and 0..3
            // throw ArgumentException without a message.
            if(minInterfaceNo <= 0) throw new ArgumentException();
            if(maxInterfaceNo <= 0) throw new ArgumentException();
            if(maxInterfaceNo < minInterfaceNo) throw new ArgumentException();
            _minInterfaceNo = minInterfaceNo;
            _maxInterfaceNo = maxInterfaceNo;
            _displayOrder = displayOrder;
            _danteSupport = danteSupport;
        }
        public override string ToString() {
            // Gives a readable summary of the metadata, such as the range 1..3 with the model list
            // joined by commas.
            return $"Interface Range: {_minInterfaceNo}..{MaxInterfaceNo}, Supported Models: {string.Join(",", _supportedModels)} Display DisplayOrder: {_displayOrder}";
        }
    }

    /// <summary>
    /// Export attribute for limiter features, with the same model and interface-range checks as
    /// above and a limiter archetype in place of Dante support.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    [DebuggerStepThrough]
    public class ExportDeviceLimiterFeatureAttribute : ExportAttribute, IExportDeviceLimiterFeatureMetadata {
        private readonly SupportedModelTypes[] _supportedModels;
        private readonly int _minInterfaceNo;
        private readonly int _maxInterfaceNo;
        private readonly int _displayOrder;
        private LimiterArchetype _type;

        public SupportedModelTypes[] SupportedModels => _supportedModels;

        public LimiterArchetype Type { get => _type; }
        public int MinInterfaceNo => _minInterfaceNo;
        public int MaxInterfaceNo => _maxInterfaceNo;
        public int DisplayOrder => _displayOrder;


        /// <summary>
        /// The short form also defaults the interface range to 1..int.MaxValue.
        /// </summary>
        public ExportDeviceLimiterFeatureAttribute(Type contract, int displayOrder, LimiterArchetype type, params SupportedModelTypes[] supportedModels) : this(contract, 1, int.MaxValue, displayOrder, type, supportedModels) { }
        public ExportDeviceLimiterFeatureAttribute(Type contract, int minInterfaceNo, int maxInterfaceNo, int displayOrder, LimiterArchetype type, params SupportedModelTypes[] supportedModels) : base(contract) {
            // Same order of checks as the device-feature attribute, so the same bad inputs throw.
            if(supportedModels.Length == 0) throw new ArgumentException();
            _supportedModels = supportedModels.Distinct().ToArray();
            if(minInterfaceNo <= 0) throw new ArgumentException();
            if(maxInterfaceNo <= 0) throw new ArgumentException();
            if(maxInterfaceNo < minInterfaceNo) throw new ArgumentException();
            _minInterfaceNo = minInterfaceNo;
            _maxInterfaceNo = maxInterfaceNo;
            _displayOrder = displayOrder;
            _type = type;
        }
        public override string ToString() {
            return $"Limiter type: {_type}, Interface Range: {_minInterfaceNo}..{MaxInterfaceNo}, Supported Models: {string.Join(",", _supportedModels)} Display DisplayOrder: {_displayOrder}";
        }
    }

    /// <summary>
    /// Marks an enum field with its device architecture, one per field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ModelArchitectureAttribute : Attribute {
       public ModelArchitectureAttribute(DeviceArchitecture architecture) {
            Architecture = architecture;
       }

       public DeviceArchitecture Architecture { get; }
    }
}
