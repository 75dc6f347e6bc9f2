/*
 * Plain LiteDB record that pairs an ObjectId key with a name and a raw byte payload.
 */
using LiteDB;


namespace Daltetia.Session.Providers
{
    [System.Serializable]
    public sealed class EncDataBlockLiteDb
    {
        public ObjectId Id { get; set; }
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
}
