/*
 * Mutable message record used by the encoders and decoders, holding addressing, method fields,
 * parameter and payload, plus delivery and origin details. The three constructors set different
 * defaults, so the choice of constructor decides DeliveryService, the 0xffff and 0xffffffff
 * markers and AllowExternal.
 */
using System.Diagnostics;

namespace Daltetia.GarsanixLib
{
    [DebuggerDisplay( "{Tag,nq} Dest:{Destination,nq} Mindex:{Mindex,nq}  Source: {Source,nq}  DeliveryService:{DeliveryService,nq}   SourceMethodIndex:{SourceMethodIndex,nq}  OriginalSource:{OriginalSource,nq}  MethodCode:{MethodCode,nq}  Layer:{Layer,nq}  DataType:{DataType,nq}")]
    public sealed class sMsg
    {
        #region Public properties
        public string Tag { get; set; } = null;
        public bool AllowExternal { get; set; }
        public byte[] Data { get; set; }
        public DataTypes DataType { get; set; }
        public DeliveryServices DeliveryService { get; set; }
        public uint Destination { get; set; }
        public int Layer { get; set; }
        public eMethodCodes MethodCode { get; set; }
        public ushort Mindex { get; set; }
        public uint OriginalSource { get; set; }
        public short Parameter { get; set; }
        public uint Source { get; set; }
        public ushort SourceMethodIndex { get; set; }
        public int Voice { get; set; }
        #endregion


        #region Constructors 
        public sMsg
        (
          uint uSource,
          uint uDestination,
          ushort uMindex,
          int nVoice,
          int nLayer,
          eMethodCodes methodCode,
          DataTypes dataType,
          short nParameter = 0,
          int nBlobSize = 0
        )
        {
            this.Source = uSource;
            this.Destination = uDestination;
            this.Mindex = uMindex;
            this.Voice = nVoice;
            this.Layer = nLayer;
            this.MethodCode = methodCode;
            this.DataType = dataType;
            this.Parameter = nParameter;
            this.Data = new byte[nBlobSize];
            this.DeliveryService = DeliveryServices.Guaranteed;
            // A positive blob size overrides nParameter: nParameter 3 with nBlobSize 10 gives
            // Parameter 10 and a 10-byte Data.
            if (nBlobSize > 0) this.Parameter = (short)nBlobSize;
            this.SourceMethodIndex = 0xffff;
            this.OriginalSource = 0xffffffff;
            AllowExternal = true;
        }


        /// <summary>
        /// Leaves every property at its type default: Data and Tag null, OriginalSource and
        /// SourceMethodIndex 0, AllowExternal false and DeliveryService at its zero value.
        /// </summary>
        public sMsg()
        {
        }


        /// <summary>
        /// Used by the decoders; it sets Reserved code, Null type and Guaranteed delivery, and
        /// sMsg(0) gives an empty, non-null Data and Parameter 0.
        /// </summary>
        public sMsg(int nBlobSize)
        {
            this.Source = 0;
            this.Destination = 0;
            this.Mindex = 0;
            this.Voice = 0;
            this.Layer = 0;
            this.MethodCode = eMethodCodes.Reserved;
            this.DataType = DataTypes.Null;
            this.Data = new byte[nBlobSize];
            if (nBlobSize > 0) this.Parameter = (short)nBlobSize;
            else this.Parameter = 0;
            this.DeliveryService = DeliveryServices.Guaranteed;
            this.SourceMethodIndex = 0xffff;
            this.OriginalSource = 0xffffffff;
            this.AllowExternal = true;
        }
        #endregion


        #region Public properties
        /// <summary>
        /// Alias for DataType, so setting either changes both; GetDataLength reads the type through
        /// this name.
        /// </summary>
        public DataTypes GarsanixType { get => this.DataType; set => this.DataType = value; }
        #endregion
    }
}
