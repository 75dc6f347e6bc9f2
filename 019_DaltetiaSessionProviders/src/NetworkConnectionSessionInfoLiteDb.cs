/*
 * Stores the red list as a LiteDB document; both properties start initialised, so a new document
 * never has a null list.
 */
namespace Daltetia.Session.Providers
{
    using LiteDB;
    using System;

    [Serializable]
    public sealed class NetworkConnectionSessionInfoLiteDb
    {
        public ObjectId Id { get; set; } = new ObjectId();

        public uint[] NetworkRedList { get; set; } = new uint[0];
    }
}
