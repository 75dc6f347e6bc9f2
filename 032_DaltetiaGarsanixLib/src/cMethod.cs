using System.Collections.Generic;
using System;
using static System.Diagnostics.Debug;
using System.Diagnostics;
using Daltetia.PodConst;

namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Base for a single method of an object; derived classes override the Ack, Nak and Set
    /// handlers.
    /// </summary>
    public abstract class cMethod
    {
        #region Private fields  
        private readonly List<sAssignment> _alAssignments;
        private int _objectNumber;
        private object _owner;
        private SpecialGarsanixMessageFactory _specialMsgfactory = null;
        private readonly MethodKeyProvider _methodKeyProvider = new();
        private readonly DeviceHandleProvider _deviceHandleProvider = new();
        private HexDumpFormatter _hexFormatter = null;
        private uint _objectHandle;
        private GetAssignmentTypes _eGetAssignmentType = GetAssignmentTypes.None;
        #endregion


        #region Protected fields / Members 
        /// <summary>
        /// Default blob is one byte until a caller replaces it through Blob.
        /// </summary>
        protected byte[] abyData = new byte[1] { 85 };
        protected short nParameter;
        protected ushort uType;
        #endregion


        #region Events
        public event MethodEventHandler MethodChanged;
        public event RouteMessageEventHandler RouteMessageEvent;
        #endregion


        #region Private properties
        private ushort Mindex => _methodKeyProvider.MindexFromKey(MethodKey);
        #endregion


        #region Private properties 
        private int Layer { get; } = 0;
        private object Owner { set => _owner = value; }
        #endregion


        #region Public properties 
        public List<sAssignment> AlAssignments => _alAssignments;
        public bool AlwaysSync { get; }
        public byte[] Blob { get => abyData; set => abyData = value; }
        public bool FlushAssignment { get; set; } = false;
        public GetAssignmentTypes GetAssignmentType { get => _eGetAssignmentType; set => _eGetAssignmentType = value; }
        public bool HasValidSubscribers { get; set; }
        public bool InPreset { get; set; } = true;
        public uint MethodKey { get; set; }
        public DataTypes GarsanixType { get => (DataTypes)uType; set => uType = (ushort)value; }
        public short Param { get => nParameter; set => nParameter = value; }

        /// <summary>
        /// A method's PlantAssignment property is not closely correlated with Imx's idea of a plant assignment.
        /// The Imx needs this property to avoid incorrect read assignments being created as a consequence
        /// an incoming write assignment from a foreground app that is 
        /// configuring an Eng object.   For example, if a foreground app is configuring an Eng objects using
        /// Modbus3 protocol, it must also set up write assignments ( e.g. Set-DataSource) to locate block
        /// '1' registers in block '0'.   
        ///     If the a PodWare instance (e.g. MainFrame) were to persist those write assignments in normal
        /// if the Imx subsequently receives a broadcast of a Present Version message originating from PodWare,  
        /// the the Imx could mistakenly create read assignments (called plant assignments) to read block '1'.
        /// </summary>
        public bool PlantAssignment { get; set; } = false;
        /// <summary>
        /// If true, do repeated read assignments targeted at the the device -- even if there are no associated assignments.
        /// When set to false,  the object publishes the number of devices matching the assignment for synchronization purposes.
        /// </summary>
        public bool SyncFromDevice { get; set; } = false;
        #endregion


        #region Constructors
        protected cMethod
        (
          object owner,
          uint uMethodKey,
          DataTypes uGarsanixType,
          bool binPreset,
          bool bsyncFromDevice,
          GetAssignmentTypes egetAssignmentType,
          bool balwaysSync,
          uint objectHandle,
          int objectNumber
        )
        {
            _objectNumber = objectNumber;
            Owner = owner;
            _objectHandle = objectHandle;
            MethodKey = uMethodKey;
            // Layer is read from bits 19..22 of the method key.
            Layer = this._methodKeyProvider.LayerFromKey(uMethodKey);
            GarsanixType = uGarsanixType;
            InPreset = binPreset;
            SyncFromDevice = bsyncFromDevice;
            GetAssignmentType = egetAssignmentType;
            AlwaysSync = balwaysSync;
            _alAssignments = new List<sAssignment>();

            // mS methods start with a parameter of -8004.
            if ( uGarsanixType == DataTypes.mS)
            {
                Param = -8004;
            }
        }
        #endregion


        /// <summary>
        /// Indicates whether and how method value is to be retrieved from device.   See comments on GarsanixAPI.GetDataSource()
        /// </summary>
        public enum GetAssignmentTypes
        {
            None = 0,
            Polled = 1,
            Periodic = 2,
            // InterPod messages exchanged by apps and imx are marked "always sync", "non-configure".   
            // The PodMgr rebroadcasts messages marked "always sync" with the "non-configure" flag clear.
            AlwaysSyncIndicator = 3
        }


        public enum MethodTypes
        {
            Device = 0,
            Control = 1
        }


        #region Protected methods 

        /// <summary>
        /// A type mismatch is reported but the acknowledgement is still accepted.
        /// </summary>
        protected virtual void AckMethod(sMsg msg)
        {
            if (this.GarsanixType != msg.GarsanixType) { this.ReportDataTypeMismatch(msg);}
        }


        protected virtual void NakMethod(sMsg msg)
        {
            if ( this.GarsanixType != msg.GarsanixType) { this.ReportDataTypeMismatch(msg); }
        }


        /// <summary>
        /// Creates the hex formatter on first use; neither branch below does anything yet.
        /// </summary>
        private void ReportDataTypeMismatch(sMsg msg) 
        {
            if (_hexFormatter == null) { _hexFormatter = new HexDumpFormatter(); }
            if ( msg.GarsanixType == DataTypes.Blob)
            {
            }


            if (this.GarsanixType == DataTypes.Blob)
            {
            }
        }


        protected virtual void OnMethodChanged(RouteMessageEventArgs e)
        {
            MethodChanged?.Invoke(this, e);
        }


        /// <summary>
        /// An exception from any subscriber is logged and not rethrown, so routing never fails back
        /// into the caller.
        /// </summary>
        protected virtual void OnRouteMessage(RouteMessageEventArgs e)
        {
            try
            {
                RouteMessageEvent?.Invoke(this, e);
            }
            catch ( Exception ex)
            {
                LoggingProvider.Log(ex.ToString());
            }
        }


        /// <summary>
        /// Returns false and leaves the value unchanged when the incoming type differs from this
        /// method's type.
        /// </summary>
        protected virtual bool SetMethod(sMsg msg)
        {
            if ( this.GarsanixType != msg.GarsanixType)
            {
                this.ReportDataTypeMismatch(msg);
                return false;
            }
            return true;
        }
        #endregion


        #region Private methods 
        /// <summary>
        /// The attribute removes calls from non-DEBUG builds, so no debug message is routed there.
        /// </summary>
        [Conditional("DEBUG")]
        private void SendDebugMessage(string str)
        {
            LoggingProvider.Log(str);

            if (this._specialMsgfactory == null) _specialMsgfactory = new SpecialGarsanixMessageFactory();
            this.OnRouteMessage(new RouteMessageEventArgs( this._specialMsgfactory.MakeDebugMessage(str)));
        }
        #endregion
    }
}
