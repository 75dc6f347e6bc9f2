/*
 * Reads a .ddn file as a fixed sequence of binary-serialized records and builds a DdnFileData from
 * them. Read first checks the path and a 100 MiB size cap. It then pulls records from one stream
 * in this order: an XOR-encoded password byte array, a LegacyFileInfo header and an object count.
 * Each object follows as its number, a method count and pairs of an int key and a LegacyMethod.
 * The private Validate helpers bound counts and lengths before they drive loops or collection
 * sizes. Any failure that is not already a DdnFileException or FileNotFoundException is wrapped in
 * a DdnFileException carrying the file path.
 */
using Daltetia.FullMode.Module.DdnProviders.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Daltetia.FullMode.Module.DdnProviders
{
    /// <summary>
    /// Reader for .ddn files.
    /// Handles legacy .NET serialization format with custom type mapping.
    /// </summary>
    /// <remarks>
    /// This reader uses .NET Binary Serialization to deserialize .ddn files.
    /// The files use a legacy format with types from the SerializeLib and GarsanixLib
    /// namespaces that are mapped to equivalents in this assembly.
    /// </remarks>
    internal sealed class DdnFileReader
    {
        /// <summary>
        /// Read a .ddn file and return its structured data.
        /// </summary>
        /// <param name="filePath">Path to the .ddn file.</param>
        /// <returns>Parsed DDN file data.</returns>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="ArgumentNullException">The filePath is null or empty.</exception>
        /// <exception cref="DdnFileException">The file format is invalid.</exception>
        public DdnFileData Read(string filePath)
        {
            // A whitespace-only path is rejected with the same ArgumentNullException as a null or
            // empty one.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath), "File path cannot be null or empty");

            if (!File.Exists(filePath))
                throw new FileNotFoundException($"DDN file not found: {filePath}", filePath);

            FileInfo fileInfo = new FileInfo(filePath);

            // Check file size before opening
            if (fileInfo.Length > 104857600L)
            {
                // 104857600 bytes is 100 MiB; the on-disk length is checked before any stream is
                // opened, so an oversized file never reaches the formatter.
                throw new DdnFileException(
                        $"DDN file size ({fileInfo.Length} bytes) exceeds maximum allowed size ({104857600} bytes)")
                    .WithFilePath(filePath);
            }

            // The catch order matters: DdnFileException and FileNotFoundException pass through
            // unchanged, keeping their own message and Data entries. Anything else, such as an
            // invalid cast, a truncated stream or a SerializationException from the binder, is
            // wrapped with the file path.
            try
            {
                // FileShare.Read lets other readers open the file while it is being read, and the
                // using block closes the stream on return and on every exception path.
                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // One formatter is reused for every record so that all reads advance the same
                    // stream position; each Deserialize call consumes exactly one serialized
                    // graph.
                    BinaryFormatter bf = new BinaryFormatter
                    {
                        Binder = new LegacySerializationBinder()
                    };

                    DdnFileData result = new DdnFileData();

                    // Deserialize in exact order as original implementation
                    byte[] pwBytes = (byte[])bf.Deserialize(fs);
                    // Validation comes before decryption, so a null array or one longer than 256
                    // bytes throws before any decoding.
                    ValidatePasswordBytes(pwBytes);
                    result.Password = DecryptPassword(pwBytes);

                    // A record of another type here throws on the cast, and the generic catch
                    // below wraps that exception.
                    LegacyFileInfo fileInfoStruct = (LegacyFileInfo)bf.Deserialize(fs);
                    result.ModelNumber = fileInfoStruct.uModel;
                    result.PanelType = fileInfoStruct.uPanelType;
                    // The int version is narrowed to ushort; in an unchecked context only the low
                    // 16 bits survive, so 65538 becomes 2.
                    result.FileVersion = (ushort)fileInfoStruct.uFileVersion;
                    result.AppVersion = fileInfoStruct.strAppVersion;
                    result.DeviceVersion = fileInfoStruct.uDeviceVersion;

                    // The count is validated before it sizes the dictionary and bounds the loop; a
                    // count of 0 leaves Objects empty.
                    int objectCount = (int)bf.Deserialize(fs);
                    ValidateObjectCount(objectCount);

                    result.Objects = new Dictionary<int, DdnObject>(objectCount);

                    for (int i = 0; i < objectCount; i++)
                    {
                        int objNum = (int)bf.Deserialize(fs);
                        DdnObject obj = new DdnObject
                        {
                            ObjectNumber = objNum,
                            Methods = new Dictionary<int, DdnMethod>()
                        };

                        // Each object has its own method count, limited to 0..1000, so one file
                        // can hold at most 1000 × 1000 method records.
                        int methodCount = (int)bf.Deserialize(fs);
                        ValidateMethodCount(methodCount);

                        for (int j = 0; j < methodCount; j++)
                        {
                            // Each method is stored as two consecutive records, the int key and
                            // then the LegacyMethod; reading them in another order would misalign
                            // every later record.
                            int compactKey = (int)bf.Deserialize(fs);

                            LegacyMethod cMethod = (LegacyMethod)bf.Deserialize(fs);

                            if (cMethod == null)
                            {
                                throw new DdnFileException("Null method encountered in object at index")
                                    .WithContext(objNum, j)
                                    .WithFilePath(filePath);
                            }

                            // Validate blob size if present
                            if (cMethod.blob != null && cMethod.blob.Length > 10485760)
                            {
                                // 10485760 bytes is 10 MiB; a null blob passes this check and is
                                // stored as null.
                                throw new DdnFileException(
                                        $"Method blob size ({cMethod.blob.Length} bytes) exceeds maximum allowed size")
                                    .WithContext(objNum, ExtractMindex(compactKey));
                            }

                            // Extract Mindex from compact key
                            int mindex = ExtractMindex(compactKey);

                            // The indexer overwrites instead of throwing, so keys with equal low
                            // 16 bits keep only the later method; for example, 0x00010005 and
                            // 0x00020005 both land on Mindex 5.
                            obj.Methods[mindex] = new DdnMethod
                            {
                                Mindex = mindex,
                                Parameter = cMethod.param,
                                Blob = cMethod.blob,
                                Type = cMethod.type
                            };
                        }

                        // A repeated object number replaces the earlier object as a whole,
                        // including all of its methods.
                        result.Objects[objNum] = obj;
                    }

                    return result;
                }
            }
            catch (DdnFileException)
            {
                // Re-throw our own exceptions
                throw;
            }
            catch (FileNotFoundException)
            {
                // Re-throw file not found exceptions
                throw;
            }
            catch (Exception ex)
            {
                throw new DdnFileException("Failed to read DDN file", ex)
                    .WithFilePath(filePath);
            }
        }

        /// <summary>
        /// Validate password bytes.
        /// </summary>
        private void ValidatePasswordBytes(byte[] pwBytes)
        {
            if (pwBytes == null)
                throw new DdnFileException("Password data is null");

            // Only the upper bound is checked, so an empty array passes and decrypts to an empty
            // string.
            if (pwBytes.Length > 256)
            {
                DdnFileException exception = new DdnFileException("Password length exceeds maximum allowed length");
                exception.Data["PasswordLength"] = pwBytes.Length;
                throw exception;
            }
        }

        /// <summary>
        /// Validate object count.
        /// </summary>
        private void ValidateObjectCount(int count)
        {
            if (count < 0)
            {
                DdnFileException exception = new DdnFileException("Invalid object count");
                exception.Data["ObjectCount"] = count;
                throw exception;
            }

            // Together with the check above, the accepted range is 0..1000 inclusive, and the Data
            // entries record the offending count.
            if (count > 1000)
            {
                DdnFileException exception = new DdnFileException("Object count exceeds maximum allowed");
                exception.Data["ObjectCount"] = count;
                exception.Data["MaxObjectCount"] = 1000;
                throw exception;
            }
        }

        /// <summary>
        /// Validate method count.
        /// </summary>
        private void ValidateMethodCount(int count)
        {
            if (count < 0)
            {
                DdnFileException exception = new DdnFileException("Invalid method count");
                exception.Data["MethodCount"] = count;
                throw exception;
            }

            if (count > 1000)
            {
                DdnFileException exception = new DdnFileException("Method count exceeds maximum allowed");
                exception.Data["MethodCount"] = count;
                exception.Data["MaxMethodCount"] = 1000;
                throw exception;
            }
        }
        /// <summary>
        /// Decrypt password using XOR cipher.
        /// </summary>
        /// <param name="encryptedPw">The encrypted password bytes.</param>
        /// <returns>The decrypted password string.</returns>
        private string DecryptPassword(byte[] encryptedPw)
        {
            if (encryptedPw == null || encryptedPw.Length == 0)
                return string.Empty;

            StringBuilder result = new StringBuilder(encryptedPw.Length);

            for (int i = 0; i < encryptedPw.Length; i++)
            {
                // Each byte is inverted by XOR with 255; for example, 0xB6 becomes 0x49, 'I'. An
                // encoded 0xFF decodes to 0 and ends the password, so any later bytes are ignored.
                byte currChar = (byte)(encryptedPw[i] ^ 255);
                if (currChar == 0)
                    break;

                // Each decoded byte becomes the char with the same code, 0..255, without any
                // encoding lookup.
                result.Append((char)currChar);
            }

            return result.ToString();
        }

        /// <summary>
        /// Extract Mindex from compact key.
        /// </summary>
        private int ExtractMindex(int compactKey)
        {
            // Keeps the low 16 bits and drops the upper half; for example, 0x00030005 (196613)
            // gives 5, and a key of -1 gives 65535.
            return compactKey & 0xFFFF;
        }
    }
}
