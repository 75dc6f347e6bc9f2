using System;
using System.IO;

namespace Daltetia.FullMode.Module.DdnProviders.Exceptions
{
    /// <summary>
    /// DDN 파일 처리 중 발생한 예외
    /// </summary>
    public sealed class DdnFileException : Exception
    {
        public DdnFileException(string message) : base(message)
        {
        }

        public DdnFileException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// 파일 경로 정보 추가
        /// </summary>
        public DdnFileException WithFilePath(string filePath)
        {
            // Only the file name is kept, so directory parts of the path never reach the error
            // data; a null path stores null.
            Data["FilePath"] = Path.GetFileName(filePath);
            return this;
        }

        /// <summary>
        /// 처리 중인 Object와 Method 정보 추가
        /// </summary>
        public DdnFileException WithContext(int objectNumber, int methodIndex)
        {
            // Repeated calls overwrite these keys, so only the latest position is kept.
            Data["ObjectNumber"] = objectNumber;
            Data["MethodIndex"] = methodIndex;
            return this;
        }

        /// <summary>
        /// 엔티티 타입 정보 추가
        /// </summary>
        public DdnFileException WithEntityType(Type entityType)
        {
            // Stores the short type name; a null type leaves a null value under the key.
            Data["EntityType"] = entityType?.Name;
            return this;
        }
    }
}
