/*
 * Transfers a file to or from an FTP server with FtpWebRequest's asynchronous begin calls, and
 * reports progress and outcome through PostStatusEvent, tagged with the device's address string.
 * Each public method stores its local path in a field and sets up a passive binary request with
 * the stored credentials. It then hands the request to a callback on another thread, which does
 * the copying. Uploads post a percentage after every 384-byte chunk and post Failed from a
 * 10-second timer if chunks stop. Downloads post only the final byte count or a failure.
 */
using System;
using System.IO;
using System.Net;
using System.Timers;
using Daltetia.PodConst;

namespace Daltetia.StackLib
{
    public sealed class FtpClient
    {
        /// <summary>
        /// Chunk size for both directions; for uploads it also sets how often progress is posted.
        /// </summary>
        private const int FTPBUF_SIZE = 384;
        private readonly string _ftpUsername;
        private readonly string _ftpPassword;
        private readonly string _ipAddressString;
        private string _sourceFileLoc;
        private string _destFileLoc;
        /// <summary>
        /// Lets the stale-connection timer repeat the last progress value in its Failed report.
        /// </summary>
        private int _lastValueSent;
        private FTPstate _lastStateSent;
        /// <summary>
        /// Created by the upload loop on its first chunk and disposed and cleared in its finally
        /// block, so each upload starts with a new timer.
        /// </summary>
        private Timer _timerStaleConnectionChecker;

        public delegate void PostStatusEventHandler(string ipAddressString, int value, FTPstate state);

        public event PostStatusEventHandler PostStatusEvent;

        // ***************************************************
        public FtpClient(string ipAddressString, string username, string password)
        {
            _ipAddressString = ipAddressString;
            _ftpUsername = username;
            _ftpPassword = password;
        }

        // ***************************************************
        ~FtpClient()
        {
        }

        // ***************************************************
        private void PostStatus(string ipAddressString, int value, FTPstate state)
        {
            // Handlers run on whichever thread calls this: a request callback thread or the
            // timer's thread. The value is recorded after the handlers return.
            PostStatusEvent?.Invoke(ipAddressString, value, state);

            _lastValueSent = value;
            _lastStateSent = state;
        }

        // ***************************************************
        // Supports Upload of Source File to Destination file
        // ---------------------------------------------------
        public void FtpUpload(string fileSource, string fileDest)
        {
            // The source path reaches the callback through this field, not through the request
            // state.
            _sourceFileLoc = fileSource;

            // fileDest must be an absolute FTP URI naming the target file; Uri throws for a
            // relative string.
            var req = (FtpWebRequest)WebRequest.Create( new Uri( fileDest ) );
            req.KeepAlive = true;
            req.UseBinary = true;
            req.UsePassive = true;
            req.Credentials = new NetworkCredential( _ftpUsername, _ftpPassword );
            req.Method = WebRequestMethods.Ftp.UploadFile;
            req.Timeout = 5000;
            req.ReadWriteTimeout = 5000;

            // Returns at once; the file is opened and sent in FtpUploadGetstreamCallback.
            req.BeginGetRequestStream( FtpUploadGetstreamCallback, req );
        }

        // ***************************************************
        private void FtpUploadGetstreamCallback(IAsyncResult iar)
        {
            // Declared outside the try so the catch can report how many bytes were sent.
            var nSoFar = 0;
            var req = (FtpWebRequest)iar.AsyncState;

            try
            {
                var ftpBuffer = new byte[FTPBUF_SIZE];

                using ( var M_source = System.IO.File.OpenRead( _sourceFileLoc ) )
                using ( var stream = req.EndGetRequestStream( iar ) )
                {
                    // An empty source file skips the loop, creates no timer and is reported as 100
                    // and Finished.
                    while ( nSoFar < M_source.Length )
                    {
                        var R1 = M_source.Read( ftpBuffer, 0, FTPBUF_SIZE );

                        // Update the progress
                        nSoFar += R1;
                        stream.Write( ftpBuffer, 0, R1 );

                        // Count our progress, times 100!
                        var value = (int)( nSoFar * 100L / M_source.Length );
                        // The 100L keeps the product in long range; a 1000-byte file posts 38, 76
                        // and then 100 after chunks of 384, 384 and 232 bytes.
                        PostStatus( _ipAddressString, value, FTPstate.Sending );

                        // The timer is stopped and restarted after every chunk, so it elapses only
                        // when 10 seconds pass between two restarts.
                        if ( _timerStaleConnectionChecker == null )
                        {
                            //--- Create and start a timer again  
                            _timerStaleConnectionChecker = new Timer { Interval = 10000 };
                            _timerStaleConnectionChecker.Elapsed += TimerStaleConnection_Elapsed;
                        }
                        else
                        {
                            _timerStaleConnectionChecker.Stop();
                        }
                        _timerStaleConnectionChecker.Start();
                    }
                }

                _timerStaleConnectionChecker?.Stop();

                // Mark as successful
                PostStatus( _ipAddressString, 100, FTPstate.Finished );
            }
            catch ( Exception ex )
            {
                // On failure the value posted is the byte count sent so far, not a percentage.
                LoggingProvider.Log( ex.ToString() );

                // Mark as failed
                PostStatus( _ipAddressString, nSoFar, FTPstate.Failed );
            }
            finally
            {
                if (_timerStaleConnectionChecker != null)
                {
                    _timerStaleConnectionChecker.Stop();
                    _timerStaleConnectionChecker.Dispose();
                    _timerStaleConnectionChecker = null;
                }
            }
        }

        // ***************************************************
        // Notification that this device has not responded in a while
        // ---------------------------------------------------
        // ReSharper disable once IdentifierTypo
        private void TimerStaleConnection_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Posts Failed with the last percentage sent; the upload loop keeps running, so a
            // later chunk can still post Sending or Finished.
            LoggingProvider.Log("FtpClient.TimerStaleConnection_Elapsed");

            _timerStaleConnectionChecker.Stop();

            // Mark as failed
            PostStatus( _ipAddressString, _lastValueSent, FTPstate.Failed );
        }

        // ***************************************************
        // Supports Download from Source File onto Destination file
        // ---------------------------------------------------
        public void FtpDownload(string fileSource, string fileDest)
        {
            _destFileLoc = fileDest;

            // fileSource must be an absolute FTP URI naming the remote file.
            var req = (FtpWebRequest)WebRequest.Create(new Uri(fileSource));
            req.KeepAlive = true;
            req.UseBinary = true;
            req.UsePassive = true;
            req.Credentials = new NetworkCredential( _ftpUsername, _ftpPassword );
            req.Method = WebRequestMethods.Ftp.DownloadFile;
            req.Timeout = 5000;
            req.ReadWriteTimeout = 5000;
            // Returns at once; the response is read and saved in FtpDownloadGetstreamCallback.
            req.BeginGetResponse(new AsyncCallback(FtpDownloadGetstreamCallback), req);
        }

        // ***************************************************
        private void FtpDownloadGetstreamCallback(IAsyncResult iar)
        {
            var nSoFar = 0;

            try
            {
                var req = (FtpWebRequest)iar.AsyncState;
                var res = (FtpWebResponse)req.GetResponse();
                var ftpBuffer = new byte[FTPBUF_SIZE];

                // Create truncates an existing file, so a shorter download over an existing longer
                // file leaves no old trailing bytes.
                using ( var M_source = System.IO.File.Create( _destFileLoc ) )
                using ( var stream = res.GetResponseStream() )
                {
                    // Reads until the response stream returns 0 bytes and posts nothing meanwhile;
                    // the Finished value is the total byte count, not 100 as for uploads.
                    while ( true )
                    {
                        var nBytesRead = stream.Read( ftpBuffer, 0, FTPBUF_SIZE );

                        // We're done...
                        if ( nBytesRead == 0 )
                        {
                            break;
                        }

                        // We still have to write the rest of the bytes
                        nSoFar += nBytesRead;
                        M_source.Write( ftpBuffer, 0, nBytesRead );
                    }
                }

                // Mark as succeeded
                PostStatus( _ipAddressString, nSoFar, FTPstate.Finished );
            }
            catch ( WebException ex )
            {
                // Both catch blocks log and post Failed with the bytes written so far; only the
                // log format differs.
                LoggingProvider.Log( ex );
                PostStatus( _ipAddressString, nSoFar, FTPstate.Failed );
            }
            catch ( Exception ex )
            {
                LoggingProvider.Log( ex.ToString() );
                PostStatus( _ipAddressString, nSoFar, FTPstate.Failed );
            }
        }               
    }
}
