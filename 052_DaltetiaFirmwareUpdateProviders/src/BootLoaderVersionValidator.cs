/*
 * Decides whether a device's bootloader is new enough by reading a version text file from the
 * device over FTP and comparing the parsed number with a fixed threshold. Answers are cached per
 * device handle in a static dictionary, so all instances share them even though each import gets a
 * new instance. The device overload skips FTP entirely when the firmware check passes. Otherwise
 * it takes the address from the device's TCP/IP connection and calls the address overload. Errors
 * on the FTP path are published as log events and turned into false.
 */
using FluentFTP;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.IO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Daltetia.Firmware.Update.Providers
{
    [Export(typeof(IBootLoaderVersionValidator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BootLoaderVersionValidator : IBootLoaderVersionValidator
    {
        private readonly IEventAggregator _eva;

        private const string FtpPassword = "FTP_PASSWORD_PLACEHOLDER";
        private const string FtpUsername = "FTP_USERNAME_PLACEHOLDER";
        private const string BootVersionFileName = "BootVer.txt";
        private const int FtpBufferSize = 512;

        /// <summary>
        /// Static so cached answers outlive individual instances; entries are never removed here,
        /// so a handle keeps its first cached answer for the life of the process.
        /// </summary>
        private static ConcurrentDictionary<uint, bool> cachedDeviceBootLoaderCheck;

        #region Constructor

        [ImportingConstructor]
        public BootLoaderVersionValidator(IEventAggregator eva)
        {
            _eva = eva;
            if (cachedDeviceBootLoaderCheck == null)
            {
                cachedDeviceBootLoaderCheck = new ConcurrentDictionary<uint, bool>();
            }
        }

        #endregion

        #region IBootLoaderVersionValidator Implementation

        public bool IsValid(string ipAddress, uint deviceHandle)
        {
            // A cached false is returned just like a cached true, without contacting the device
            // again.
            if (cachedDeviceBootLoaderCheck.ContainsKey(deviceHandle))
            {
                return cachedDeviceBootLoaderCheck[deviceHandle];
            }

            FtpClient ftpClient = null;

            try
            {
                ftpClient = new FtpClient
                {
                    Host = ipAddress,
                    Credentials = new NetworkCredential(FtpUsername, FtpPassword),
                    TransferChunkSize = FtpBufferSize,
                    DownloadDataType = FtpDataType.Binary,
                    EnableThreadSafeDataConnections = true
                };

                // Two-second limit on connecting, so an unreachable device does not block the
                // caller for long.
                ftpClient.ConnectTimeout = 2000;

                ftpClient.Connect();

                // This path returns false without caching, so the next call for this handle tries
                // the device again; the finally block still disposes the client.
                if (!ftpClient.FileExists(BootVersionFileName))
                    return false;

                bool success = ftpClient.Download(out byte[] fileData, BootVersionFileName);

                ftpClient.Disconnect();

                //convert version to double and validate
                if (fileData.Length > 0 && success)
                {
                    //the Convert function will treat a dot as a decimal, regardless of thread's culture info, so we don't need to re-create an info culture object
                    var version = Convert.ToDouble(Encoding.ASCII.GetString(fileData), CultureInfo.InvariantCulture);

                    // The text is parsed with the invariant culture, so "1.203" gives true and
                    // "1.2" gives false. Non-numeric text throws FormatException, which the catch
                    // logs and turns into an uncached false.
                    if (version >= 1.203)
                    {
                        // If the add fails, it waits 100 ms and tries once more; the return value
                        // does not depend on either attempt.
                        if (!cachedDeviceBootLoaderCheck.TryAdd(deviceHandle, true))
                        {
                            Thread.Sleep(100);
                            cachedDeviceBootLoaderCheck.TryAdd(deviceHandle, true);
                        }

                        return true;
                    }

                    if (!cachedDeviceBootLoaderCheck.TryAdd(deviceHandle, false))
                    {
                        Thread.Sleep(100);
                        cachedDeviceBootLoaderCheck.TryAdd(deviceHandle, false);
                    }
                }
                else
                {
                    // Covers an empty file and a failed download; the catch below turns this into
                    // a logged, uncached false.
                    throw new FileNotFoundException(Properties.Resources.CannotFindBootVerOnDevice);
                }

                if (!cachedDeviceBootLoaderCheck.TryAdd(deviceHandle, false))
                {
                    Thread.Sleep(100);
                    cachedDeviceBootLoaderCheck.TryAdd(deviceHandle, false);
                }

                return false;
            }
            catch (Exception ex)
            {
                // The log title carries both the address and the handle, so a failing device can
                // be identified.
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = string.Format(Properties.Resources.FetchAndValidateBootloaderInfoEventTitle, ipAddress, deviceHandle),
                    Details = ex.ToString()
                });

                return false;
            }
            finally
            {
                // Runs on every exit, including the early return when the file is missing.
                ftpClient?.Dispose();
            }
        }

        /// <summary>
        /// Only Stamp devices are checked, and they need a firmware number strictly above 1527:
        /// 1528 passes, 1527 does not.
        /// </summary>
        public bool HasMinimumFirmwareVersion(IDevice device)
        {
            //Skip FW validation for non-handheld devices
            if (device.DeviceInfo.Architecture != Branding.DeviceArchitecture.Stamp)
                return true;

            return device.DeviceInfo.FirmwareVersion > 1527;
        }

        public bool IsValid(IDevice device)
        {
            if (HasMinimumFirmwareVersion(device))
                return true;

            var connection = device.Connection as ITcpipConnection;

            // Only TCP/IP devices can be queried; this exception is not caught here and reaches
            // the caller.
            if (connection == null)
                throw new InvalidCastException("Unable to cast device connection object to ITcpipConnection");

            var ipAddress = connection.Address.ToString();
            return IsValid(ipAddress, device.DeviceInfo.DeviceHandle);
        }

        #endregion
    }
}
