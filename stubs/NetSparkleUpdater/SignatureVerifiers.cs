// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): holds the Ed25519 settings; nothing is downloaded, so nothing is verified.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.SignatureVerifiers
{
    public class Ed25519Checker : ISignatureVerifier
    {
        public Ed25519Checker(SecurityMode mode, string publicKey = null, string publicKeyFile = null,
            bool readFileBeingVerifiedInChunks = false, int chunkSize = 0)
        {
            SecurityMode = mode;
            PublicKey = publicKey;
            PublicKeyFile = publicKeyFile;
            ReadFileBeingVerifiedInChunks = readFileBeingVerifiedInChunks;
            ChunkSize = chunkSize;
        }

        public SecurityMode SecurityMode { get; }

        public string PublicKey { get; }

        public string PublicKeyFile { get; }

        public bool ReadFileBeingVerifiedInChunks { get; }

        public int ChunkSize { get; }
    }
}
