/*
 * XML-serializable pair of object number and method number identifying a preset member, written as
 * the oid and mid attributes.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO
{
    [Serializable]
    [DebuggerDisplay("(Object, Method) : ({ObjectNumber}, {MethodNumber})")]
    public sealed class DevicePresetEntityMemberInfoItem
    {
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }
    }
}
