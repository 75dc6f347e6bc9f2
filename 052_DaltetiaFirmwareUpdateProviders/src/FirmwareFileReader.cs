/*
 * Parses firmware package files (.dfw), from disk or from resources embedded in this assembly,
 * into FirmwareFile records. The layout as read is a 4-byte ASCII tag, a little-endian 2-byte
 * model number and main firmware version, and a 1-byte image count. Then come 13-byte image
 * entries, and the file ends with a little-endian 2-byte checksum. GetStreamContents checks the
 * tag and reads the model, then hands off to GetStreamExtendedContents for the rest. ReadFiles
 * does its own tag and model check so it can skip files for other models. Problems are reported
 * through IsSuccess and ErrorMessage rather than thrown, and exceptions are also published as log
 * events.
 */
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Daltetia.Firmware.Update.Providers
{
    [Export(typeof(IFirmwareFileReader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FirmwareFileReader : IFirmwareFileReader
    {

        /// <summary>
        /// Every package must begin with these ASCII bytes; anything else is rejected as not a
        /// firmware file.
        /// </summary>
        private const string DFW_ID = "NGIN";

        private readonly IEventAggregator _eva;

        #region Constructor

        [ImportingConstructor]
        public FirmwareFileReader(IEventAggregator eva)
        {
            _eva = eva;
        }

        #endregion

        public FirmwareFile ReadFile(string fileLocation)
        {
            var firmwareFile = new FirmwareFile
            {
                FileLocation = fileLocation,
                IsSuccess = true
            };

            // Scratch buffer for the tag, sized to its length and overwritten on each read.
            var byDelim = new byte[DFW_ID.Length];
            var fileInfo = new FileInfo(fileLocation);

            try
            {
                using (var infile =
                             new FileStream(fileLocation, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Passed by ref because a bad tag replaces the object, and the replacement has
                    // no FileLocation. FileName and the creation date are still filled in below.
                    GetStreamContents(infile, byDelim, fileInfo.Name, ref firmwareFile);
                }

                firmwareFile.FileName = fileInfo.Name;
                firmwareFile.FileCreatedDate = fileInfo.CreationTime.ToString();
                // Architecture is looked up only for good files. An unknown model throws
                // ArgumentOutOfRangeException, which the catch turns into a failed result.
                if (firmwareFile.IsSuccess)
                {
                    firmwareFile.DeviceArchitecture = GetArchitecture(firmwareFile.FirmwareModel);
                }
                return firmwareFile;
            }
            catch (Exception ex)
            {
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = string.Format(Properties.Resources.ExceptionThrownAttemptingToReadFirmwareFile, fileLocation, fileInfo.Name),
                    Details = ex.ToString()
                });

                // The failed result carries only the message, not the location or file name.
                return new FirmwareFile
                {
                    IsSuccess = false,
                    ErrorMessage = string.Format(Properties.Resources.UnableToReadFile, fileInfo.Name)
                };
            }

        }

        /// <summary>
        /// Picks embedded resources named "&lt;assembly name&gt;.Resources…" that end in ".dfw".
        /// Failed parses are included in the list, so callers must check IsSuccess on each entry.
        /// </summary>
        public IEnumerable<FirmwareFile> ReadFilesFromResources()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var folderName = $"{assembly.GetName().Name}.Resources";

            var files = assembly
                       .GetManifestResourceNames()
                       .Where(r => r.StartsWith(folderName) && r.EndsWith(".dfw"));

            var firmwarefiles = new List<FirmwareFile>();
            var byDelim = new byte[DFW_ID.Length];
            foreach (var file in files)
            {
                firmwarefiles.Add(ReadResourceFile(file, byDelim, assembly));
            };

            return firmwarefiles;
        }

        /// <summary>
        /// Returns the first file, in enumeration order, whose tag matches and whose model equals
        /// the requested one. Files with another tag or model are skipped silently, and exceptions
        /// are logged before the loop moves on. If nothing matches, a failed result is returned.
        /// </summary>
        public FirmwareFile ReadFiles(IEnumerable<string> fileLocations, ushort desiredModelNumber)
        {
            var byDelim = new byte[DFW_ID.Length];

            foreach (var file in fileLocations)
            {
                try
                {
                    using (var infile = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        infile.Read(byDelim, 0, DFW_ID.Length);
                        if (!Encoding.ASCII.GetString(byDelim).Equals(DFW_ID))
                        {
                            continue; //check to see if it is a file we should be reading
                        }

                        var bymod = new byte[2]; //read in the model
                        infile.Read(bymod, 0, 2);

                        // Little-endian: bytes 0x34, 0x12 give model 0x1234.
                        var modelNumber = (ushort)((bymod[0]) | ((bymod[1]) << 8));

                        if (modelNumber != desiredModelNumber)
                        {
                            continue;
                        }

                        var firmwareFile = new FirmwareFile
                        {
                            FileLocation = file,
                            IsSuccess = true,
                            FirmwareModel = modelNumber
                        };

                        // A file that matches the model is returned even if this marks it failed
                        // for lacking a main image, so the caller must check IsSuccess.
                        GetStreamExtendedContents(infile, byDelim, file, ref firmwareFile);

                        var fileInfo = new FileInfo(file);

                        firmwareFile.FileName = fileInfo.Name;
                        firmwareFile.FileCreatedDate = fileInfo.CreationTime.ToString();

                        return firmwareFile;
                    }
                }
                catch (Exception ex)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = string.Format(Properties.Resources.ExceptionOccuredReadingFirmwareFile, file),
                        Details = ex.ToString()
                    });
                }

            }

            return new FirmwareFile
            {
                IsSuccess = false,
                ErrorMessage = Properties.Resources.CannotFindMatchingFirmwareForModel
            };
        }

        #region Supporting Methods

        private FirmwareFile ReadResourceFile(string resourceFile, byte[] byDelim, Assembly assembly)
        {
            // FileName gets the full resource name, and FileLocation stays unset. The uploader
            // opens a resource by name when no disk file has that name.
            var firmwareFile = new FirmwareFile();
            var infile = assembly.GetManifestResourceStream(resourceFile);
            GetStreamContents(infile, byDelim, resourceFile, ref firmwareFile);
            firmwareFile.FileName = resourceFile;
            return firmwareFile;
        }

        private void GetStreamContents(Stream stream, byte[] byDelim, string fileName, ref FirmwareFile firmwareFile)
        {
            // Guard needed because the parameter is passed by ref and may arrive null.
            if (firmwareFile == null)
            {
                firmwareFile = new FirmwareFile();
            }

            // The stream must be at position 0 here, since the tag is read from wherever the
            // stream currently is.
            stream.Read(byDelim, 0, DFW_ID.Length);
            if (!Encoding.ASCII.GetString(byDelim).Equals(DFW_ID))
            {
                firmwareFile = new FirmwareFile
                {
                    IsSuccess = false,
                    ErrorMessage = string.Format(Properties.Resources.SelectedFileNotValid, fileName)
                };
                return;
            }

            var bymod = new byte[2]; //read in the model
            stream.Read(bymod, 0, 2);

            firmwareFile.FirmwareModel = (ushort)((bymod[0]) | ((bymod[1]) << 8));

            //Continue on with the other properties
            GetStreamExtendedContents(stream, byDelim, fileName, ref firmwareFile);
        }

        private void GetStreamExtendedContents(Stream stream, byte[] byDelim, string fileName, ref FirmwareFile firmwareFile)
        {
            var byte2 = new byte[2];
            stream.Read(byte2, 0, 2);
            firmwareFile.MainFirmwareVersion = (ushort)((byte2[0]) | ((byte2[1]) << 8));

            var byteCount = new byte[1]; //# of images
            stream.Read(byteCount, 0, 1);
            // One byte, so at most 255 entries. A count of zero leaves mainImageFound false and
            // the file is marked invalid.
            firmwareFile.ImageCount = byteCount[0];

            var mainImageFound = false;

            // Each entry is 13 bytes: a 3-byte type, 4-byte version, 4-byte size and 2-byte
            // bootloader version. Only the type is inspected; the other fields are read just to
            // move past them.
            for (var i = 0; i < firmwareFile.ImageCount; i++)
            {
                var byimageType = new byte[3];
                stream.Read(byimageType, 0, 3);

                var byimageVer = new byte[4];
                stream.Read(byimageVer, 0, 4);

                var bysize = new byte[4];
                stream.Read(bysize, 0, 4);

                var buldrVer = new byte[2];
                stream.Read(buldrVer, 0, 2);

                // Any entry typed "MAI" counts as the main image, wherever it appears in the list.
                if (Encoding.ASCII.GetString(byimageType).Equals("MAI"))
                {
                    mainImageFound = true;
                }
            }

            if (!mainImageFound)
            {
                firmwareFile.IsSuccess = false;
                firmwareFile.ErrorMessage = string.Format(Properties.Resources.SelectedFileNotValidMainImageWasNotFound, fileName);
            }
            else
            {
                // The checksum sits in the last two bytes, little-endian, so the stream must
                // support seeking and Length.
                stream.Position = stream.Length - 2;
                firmwareFile.FileCheckSum = (ushort)(stream.ReadByte() | (stream.ReadByte() << 8));
                // The CRC covers every byte before the checksum, header included; the int cast
                // limits this to files under 2 GB.
                firmwareFile.CalculatedCrc = CalcCrc(stream, (int)(stream.Length - 2));
            }
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0, most significant bit first and no final
        /// XOR. Example: the single byte 0x01 becomes 0x0100, shifts left to 0x8000 after seven
        /// steps, and the eighth step gives (0x10000 ^ 0x1021) truncated to 0x1021.
        /// </summary>
        private ushort CalcCrc(Stream stream, int nDatLength)
        {
            var data = new byte[nDatLength];
            ushort crc = 0;

            // Rewinds first, because reading the checksum left the stream at its end.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(data, 0, nDatLength);

            for (var i = 0; i < nDatLength; ++i)
            {
                crc ^= (ushort)(data[i] << 8);
                for (var j = 0; j < 8; ++j)
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc <<= 1;

                crc &= 0xFFFF;
            }
            return crc;
        }

        /// <summary>
        /// Maps model numbers to a device architecture; any model not listed throws.
        /// </summary>
        private DeviceArchitecture GetArchitecture(ushort modelNumber)
        {
            switch (modelNumber)
            {
                case 3123:
                case 3124:
                case 3153:
                case 3437:
                case 3520:
                case 3521:
                case 3544:
                case 3548:
                case 3644:
                case 3688:
                case 3967:
                    return DeviceArchitecture.Stamp;

                case 2746:
                case 3522:
                case 3748:
                case 4010:
                case 4014:
                case 4018:
                    return DeviceArchitecture.Asc;
                default:
                    throw new ArgumentOutOfRangeException(nameof(modelNumber), $"Unknown model number: {modelNumber}");
            }
        }

        #endregion
    }
}
