/*
 * Copies a firmware package to a device over FTP, always writing it as /firmware.dfw, and reports
 * progress as a whole-number percentage. The source is the local file when one exists at the given
 * name. Otherwise it is the embedded resource with exactly that name, which matches the names the
 * resource reader assigns. Exceptions are not caught here: the finally block disconnects and
 * disposes the client, and then the exception reaches the caller.
 */
using FluentFTP;
using Prism.Events;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Daltetia.Firmware.Update.Providers
{
    [Export(typeof(IFirmwareFileUploader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FirmwareFileUploader : IFirmwareFileUploader
    {
        [Import]
        private IEventAggregator _eva;
        
        #region Constants

        private const string FtpPassword = "FTP_PASSWORD_PLACEHOLDER";
        private const string FtpUsername = "FTP_USERNAME_PLACEHOLDER";
        private const int FtpBufferSize = 512;

        #endregion

        public async Task<FtpStatus> UploadAsync(string fileName, string ipAddress, IProgress<long> progress)
        {
            FtpClient client = null;
            var status = FtpStatus.Failed;

            try
            {
                client = new FtpClient
                {
                    Host = ipAddress,
                    Credentials = new NetworkCredential(FtpUsername, FtpPassword),
                    TransferChunkSize = FtpBufferSize,
                    UploadDataType = FtpDataType.Binary,
                    EnableThreadSafeDataConnections = true
                };

                await client.ConnectAsync().ConfigureAwait(false);

                // Use a local file if there is one, otherwise use embedded resource from the assembly with a matching name.

                Stream fileStream;

                // A file on disk takes precedence over an embedded resource with the same name.
                if (File.Exists(fileName))
                {
                    fileStream = File.OpenRead(fileName);
                }
                else
                {
                    var assembly = typeof(FirmwareFileUploader).Assembly;
                    fileStream = assembly.GetManifestResourceStream(fileName);

                    if (fileStream == null)
                    {
                        throw new FileNotFoundException(string.Format(Properties.Resources.FileOrResourceNotFound, fileName));
                    }
                }

                // Upload the file stream asynchronously with progress
                using (fileStream)
                {
                    var totalBytes = fileStream.Length;
                    var buffer = new byte[FtpBufferSize];
                    long uploadedBytes = 0;

                    // The remote name is fixed, whatever the source file is called.
                    using (var ftpStream = await client.OpenWriteAsync("/firmware.dfw"))
                    {
                        int readBytes;
                        while ((readBytes = await fileStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await ftpStream.WriteAsync(buffer, 0, readBytes);
                            uploadedBytes += readBytes;

                            // Integer division: after 1024 of 4096 bytes this reports 25. Reports
                            // come every 512-byte chunk, so the same percentage can repeat.
                            var percentage = (uploadedBytes * 100) / totalBytes;
                            
                            progress?.Report(percentage);
                        }
                    }
                }

                status = FtpStatus.Success;
            }
            finally
            {
                // The client is null only if building it threw, in which case there is nothing to
                // disconnect.
                if (client != null)
                {
                    await client.DisconnectAsync();
                    client.Dispose();
                }
            }

            return status;
        }
    }
}
