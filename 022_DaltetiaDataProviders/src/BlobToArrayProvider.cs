/*
 * Decodes a byte blob into signed, scaled values and passes each one to caller callbacks. The
 * first two bytes are a data-type byte and a shift count. Parse rejects blobs it cannot decode by
 * publishing an InsertErrorEvent with a hex dump from the Hexadecimal formatter. Otherwise it
 * reports the item count once, then walks the payload bytes and calls either the marker callback
 * or the value callback, with an index counted from the blob's end.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using Prism.Events;


using Daltetia.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IBlobArrayToParameterArrayProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class BlobToArrayProvider : IBlobArrayToParameterArrayProvider
    {
        private readonly IEventAggregator _eventAggregator;

        private readonly ExportFactory<IByteArrayFormatter> _hexContigStringFactory;

        private readonly ExportFactory<IByteArrayFormatter> _blobMapFactory;

        /// <summary>
        /// These are byte offsets in the blob header, and HeaderSize is the offset where the
        /// payload begins.
        /// </summary>
        private enum ParameterArrayHeader
        {
            DataType = 0,
            Shift = 1,
            HeaderSize = 2 //two elements to be skipped: data.type+shift
            
        }

        [ImportingConstructor]
        public BlobToArrayProvider(IEventAggregator eventAggregator, 
            [Import("contiguous.hexadecimal")] ExportFactory<IByteArrayFormatter> formatterFactory,
            [Import("Hexadecimal")] ExportFactory<IByteArrayFormatter> blobMapFactory)
        {             
            _eventAggregator = eventAggregator;
            _hexContigStringFactory = formatterFactory;
            _blobMapFactory = blobMapFactory;
        }

        /// <summary>
        /// Parse the contiguos binary parameters
        /// </summary>
        /// <param name="blob">Contiguous binary content</param>
        /// <param name="markerValue">Mark value to be skipped </param>
        /// <param name="provider">The provider which performs the conversion to double values</param>
        /// <param name="setCount">Number of items to be parsed.</param>
        /// <param name="valueFound">Member invoked for each parsed item. <see cref="Action" />  </param>
        /// <param name="markerValueFound">Member invoked when a marker value is encountered. <see cref="Action" />  </param>
        public void Parse(byte[] blob, int markerValue, IGarsanixValueToDoubleConverter provider, Action<int> setCount,Action<int,double> valueFound,Action<int> markerValueFound)
        {
            // A blob shorter than three bytes returns without calling any callback or publishing
            // an error.
            if (blob.Length < 3)
            {
                return;
            }
            var hasDefaultType = blob[(int) ParameterArrayHeader.DataType] == 48;
            var shift = blob[(int)ParameterArrayHeader.Shift];
            // A data-type byte of 48 or a zero shift rejects the blob. The error details render
            // the whole blob through the Hexadecimal formatter, and no callback is invoked.
            if (shift == 0 || hasDefaultType)
            {
                var message = new StringBuilder("byte[] { ");
                using (var formatter = _hexContigStringFactory.CreateExport())
                {
                    using (var mformatter = _blobMapFactory.CreateExport())
                    {
                        _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
                        {
                            Title = Properties.Resources.CantParseBlobErrorEvntMsgTitle,
                            Details = mformatter.Value.Parse(blob, 8)
                        });
                        return;
                    }
                }
            }
            var startIndex = (int) ParameterArrayHeader.HeaderSize;
            var count = blob.Length;
            // Reports the payload length, so a 6-byte blob gives 4.
            setCount(count- startIndex);
            for (int i = startIndex; i < count; i++)
            {
                ushort value = blob[i];
                // Indices run backwards: for a 6-byte blob, payload bytes 2..5 get indices 3..0.
                var reversedIndex = count - i - 1;
                // A markerValue of 0 turns marker detection off. The comparison uses the raw byte
                // before sign extension.
                if (markerValue != 0 && value == markerValue)
                {
                    markerValueFound(reversedIndex);
                }
                else
                {
                        // Sign-extends the byte to 16 bits, then shifts left, and the compound
                        // shift truncates back to 16 bits. Example: 0xFE with shift 4 becomes
                        // 0xFFFE, then 0xFFE0, which is -32 as a short.
                        if ((value & 0x80) != 0)
                            value |= 0xFF00;
                        value <<= shift;
                        valueFound(reversedIndex, provider.Convert((short) value));
                    }
            }
        }
    }
}
