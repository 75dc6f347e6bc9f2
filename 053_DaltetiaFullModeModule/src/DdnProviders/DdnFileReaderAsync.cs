using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.FullMode.Module.DdnProviders.Exceptions;

namespace Daltetia.FullMode.Module.DdnProviders
{
    /// <summary>
    /// Asynchronous utility class for reading and parsing DDN files.
    /// </summary>
    /// <remarks>
    /// File I/O is non-blocking and supports cancellation via CancellationToken.
    /// Parsing runs on a worker task.
    /// </remarks>
    internal sealed class DdnFileReaderAsync
    {
        /// <summary>
        /// Used for both FileStreams in this class.
        /// </summary>
        private const int BufferSize = 81920; // 80 KB buffer for optimal I/O performance

        /// <summary>
        /// Asynchronously loads DDN file data from the specified file path.
        /// </summary>
        /// <param name="filePath">The full path to the DDN file</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task containing the parsed DDN file data</returns>
        /// <exception cref="ArgumentNullException">Thrown when filePath is null or empty</exception>
        /// <exception cref="FileNotFoundException">Thrown when the DDN file does not exist</exception>
        /// <exception cref="DdnFileException">Thrown when file data is invalid or corrupted</exception>
        /// <exception cref="OperationCanceledException">Thrown when operation is cancelled</exception>
        public async Task<DdnFileData> ReadAsync(string filePath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            if (!File.Exists(filePath))
                throw new FileNotFoundException($"DDN file not found: {filePath}", filePath);

            // Validate file size before loading
            var fileInfo = new FileInfo(filePath);
            // The size comes from file metadata before the file is opened. Files of exactly
            // 104,857,600 bytes are still accepted.
            if (fileInfo.Length > 100 * 1024 * 1024) // 100 MB limit
            {
                throw new DdnFileException($"DDN file size ({fileInfo.Length} bytes) exceeds maximum allowed size ({100 * 1024 * 1024} bytes)")
                    .WithFilePath(filePath);
            }

            // Read file asynchronously (non-blocking I/O)
            try
            {
                // Argument and missing-file errors above are thrown unwrapped. The token stops
                // Task.Run only before parsing starts; once running, ProcessDdnData does not check
                // it.
                byte[] fileData;
                using (var fileStream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    BufferSize,
                    useAsync: true))
                {
                    // The buffer is sized from the open stream's length, not from the earlier
                    // FileInfo.
                    fileData = new byte[fileStream.Length];
                    int totalRead = 0;
                    while (totalRead < fileData.Length)
                    {
                        // ReadAsync may return fewer bytes than requested, so the loop runs until
                        // the buffer is full. A zero return before that means the file ended
                        // early, and that exception is wrapped as DdnFileException below.
                        int bytesRead = await fileStream.ReadAsync(fileData, totalRead, fileData.Length - totalRead, cancellationToken)
                            .ConfigureAwait(false);
                        if (bytesRead == 0)
                            throw new EndOfStreamException("Unexpected end of DDN file");
                        totalRead += bytesRead;
                    }
                }

                // Process parsed data on a worker task
                return await Task.Run(
                    () => ProcessDdnData(fileData, filePath),
                    cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (DdnFileException)
            {
                throw; // Re-throw DdnFileException with context preserved
            }
            catch (OperationCanceledException)
            {
                throw; // Re-throw cancellation exceptions
            }
            catch (Exception ex)
            {
                // Any other failure, such as I/O, access or a short read, becomes DdnFileException
                // with the path, keeping the original as inner exception.
                throw new DdnFileException("Failed to read DDN file", ex)
                    .WithFilePath(filePath);
            }
        }

        /// <summary>
        /// Processes DDN binary data and deserializes into structured objects.
        /// </summary>
        private DdnFileData ProcessDdnData(byte[] fileData, string filePath)
        {
            // Deserialize calls must follow the file layout exactly: password bytes, file info,
            // object count, then for each object its number, method count and key/method pairs. A
            // cast that does not match ends up as a wrapped DdnFileException.
            using (var memoryStream = new MemoryStream(fileData))
            {
                var formatter = new BinaryFormatter { Binder = new LegacySerializationBinder() };
                var result = new DdnFileData();

                try
                {
                    // Read and decrypt password
                    var pwBytes = (byte[])formatter.Deserialize(memoryStream);
                    // An empty password array passes and decrypts to an empty string.
                    ValidatePasswordBytes(pwBytes);
                    result.Password = DecryptPassword(pwBytes);

                    // Read file info
                    var fileInfo = (LegacyFileInfo)formatter.Deserialize(memoryStream);
                    result.ModelNumber = fileInfo.uModel;
                    result.PanelType = fileInfo.uPanelType;
                    result.FileVersion = (ushort)fileInfo.uFileVersion;
                    result.AppVersion = fileInfo.strAppVersion;
                    result.DeviceVersion = fileInfo.uDeviceVersion;

                    // Read objects
                    var objectCount = (int)formatter.Deserialize(memoryStream);
                    // Checked before the count becomes the dictionary capacity. Counts from 0 to
                    // 1000 are accepted.
                    ValidateObjectCount(objectCount);

                    result.Objects = new Dictionary<int, DdnObject>(objectCount);

                    for (int i = 0; i < objectCount; i++)
                    {
                        var objNumber = (int)formatter.Deserialize(memoryStream);

                        var objData = new DdnObject
                        {
                            ObjectNumber = objNumber,
                            Methods = new Dictionary<int, DdnMethod>()
                        };

                        var methodCount = (int)formatter.Deserialize(memoryStream);
                        ValidateMethodCount(methodCount);

                        for (int j = 0; j < methodCount; j++)
                        {
                            var compactKey = (int)formatter.Deserialize(memoryStream);
                            var method = (LegacyMethod)formatter.Deserialize(memoryStream);

                            if (method == null)
                            {
                                throw new DdnFileException("Null method encountered in object at index")
                                    .WithContext(objNumber, j)
                                    .WithFilePath(filePath);
                            }

                            // Only the low 16 bits form the key. Keys that differ only in the high
                            // bits map to the same mindex, and the later method replaces the
                            // earlier one.
                            var mindex = ExtractMindex(compactKey);

                            // Validate method blob size to prevent DoS
                            if (method.blob != null && method.blob.Length > 10 * 1024 * 1024)
                            {
                                throw new DdnFileException($"Method blob size ({method.blob.Length} bytes) exceeds maximum allowed size")
                                    .WithContext(objNumber, mindex);
                            }

                            // A null blob is stored as null, and a repeated mindex overwrites the
                            // earlier entry.
                            objData.Methods[mindex] = new DdnMethod
                            {
                                Mindex = mindex,
                                Parameter = method.param,
                                Blob = method.blob,
                                Type = method.type
                            };
                        }

                        // A repeated object number replaces the earlier object along with all its
                        // methods.
                        result.Objects[objNumber] = objData;
                    }

                    return result;
                }
                catch (DdnFileException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Validation errors pass through above unchanged. Cast, format and binder
                    // errors become DdnFileException with the path.
                    throw new DdnFileException("Failed to deserialize DDN file", ex)
                        .WithFilePath(filePath);
                }
            }
        }

        /// <summary>
        /// SerializationBinder that restricts deserialization of DDN files to known legacy types.
        /// </summary>
        /// <remarks>
        /// Only non-generic types whose names start with "Daltetia" are resolved, and only from
        /// the assemblies that define the legacy DDN types.
        /// All other types are refused, so the formatter cannot fall back to resolving them itself.
        /// </remarks>
        private sealed class LegacySerializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            private static readonly Assembly[] LegacyAssemblies =
            {
                typeof(LegacyFileInfo).Assembly,
                typeof(LegacyMethod).Assembly
            };

            /// <summary>
            /// assemblyName is ignored. The type is looked up by full name in the two legacy
            /// assemblies only, and the first match wins. Names containing '[', ']' or ',' are
            /// refused before lookup, which excludes generic argument lists and assembly-qualified
            /// names.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Allow only legacy types from the "Daltetia" namespace
                if (typeName != null
                    && typeName.StartsWith("Daltetia", StringComparison.Ordinal)
                    && typeName.IndexOfAny(new[] { '[', ']', ',' }) < 0)
                {
                    foreach (var assembly in LegacyAssemblies)
                    {
                        var type = assembly.GetType(typeName, false);
                        // Generic types are refused even when found.
                        if (type != null && !type.IsGenericType)
                            return type;
                    }
                }

                // Refuse all other types to prevent arbitrary code execution
                throw new System.Runtime.Serialization.SerializationException($"Type '{typeName}' is not allowed in DDN files");
            }
        }

        /// <summary>
        /// Validates password data to prevent attacks via oversized buffer.
        /// </summary>
        private void ValidatePasswordBytes(byte[] pwBytes)
        {
            if (pwBytes == null)
                throw new DdnFileException("Password data is null");

            // Up to 256 bytes is accepted. The actual length is attached to the exception's Data.
            if (pwBytes.Length > 256) // Reasonable upper bound
            {
                var exception = new DdnFileException("Password length exceeds maximum allowed length");
                exception.Data["PasswordLength"] = pwBytes.Length;
                throw exception;
            }
        }

        /// <summary>
        /// Validates object count to prevent excessive memory allocation.
        /// </summary>
        private void ValidateObjectCount(int count)
        {
            // The accepted range is 0 to 1000 inclusive, and the failing count is attached to the
            // exception's Data. ValidateMethodCount applies the same range.
            if (count < 0)
            {
                var exception = new DdnFileException("Invalid object count");
                exception.Data["ObjectCount"] = count;
                throw exception;
            }

            if (count > 1000)
            {
                var exception = new DdnFileException("Object count exceeds maximum allowed");
                exception.Data["ObjectCount"] = count;
                exception.Data["MaxObjectCount"] = 1000;
                throw exception;
            }
        }

        /// <summary>
        /// Validates method count to prevent excessive memory allocation.
        /// </summary>
        private void ValidateMethodCount(int count)
        {
            if (count < 0)
            {
                var exception = new DdnFileException("Invalid method count");
                exception.Data["MethodCount"] = count;
                throw exception;
            }

            if (count > 1000)
            {
                var exception = new DdnFileException("Method count exceeds maximum allowed");
                exception.Data["MethodCount"] = count;
                exception.Data["MaxMethodCount"] = 1000;
                throw exception;
            }
        }

        /// <summary>
        /// Decrypts password by XORing each byte with 0xFF and trimming at first null terminator.
        /// </summary>
        private string DecryptPassword(byte[] encryptedPw)
        {
            if (encryptedPw == null || encryptedPw.Length == 0)
                return string.Empty;

            var result = new StringBuilder(encryptedPw.Length);
            for (int i = 0; i < encryptedPw.Length; i++)
            {
                // XOR with 0xFF inverts each byte, so 0xBE becomes 0x41 ('A'). A stored 0xFF
                // decodes to zero and ends the password.
                byte decrypted = (byte)(encryptedPw[i] ^ 0xFF);
                if (decrypted == 0)
                {
                    break;
                }
                // Each byte maps directly to a char from U+0000 to U+00FF, with no text encoding
                // applied.
                result.Append((char)decrypted);
            }
            return result.ToString();
        }

        /// <summary>
        /// Extracts mindex from compact key (its low 16 bits).
        /// </summary>
        private int ExtractMindex(int compactKey)
        {
            // For example, 0x00030007 gives 7. Negative keys also keep only their low 16 bits, so
            // -1 gives 65535.
            return compactKey & 0xFFFF;
        }

        /// <summary>
        /// Checks that the specified file exists and is at least 16 bytes long.
        /// </summary>
        /// <param name="filePath">The full path to the file to check</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task containing true if the first 16 bytes could be read, false otherwise</returns>
        public async Task<bool> ValidateFileSignatureAsync(string filePath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return false;

            if (!File.Exists(filePath))
                return false;

            try
            {
                byte[] signature = new byte[16];
                using (var stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    BufferSize,
                    useAsync: true))
                {
                    // The result depends only on the file opening, being at least 16 bytes long
                    // and the read not throwing.
                    if (stream.Length < 16)
                        return false;

                    await stream.ReadAsync(signature, 0, 16, cancellationToken)
                        .ConfigureAwait(false);
                }

                return true;
            }
            catch
            {
                // Any exception, cancellation included, yields false instead of propagating.
                return false;
            }
        }
    }
}
