/*
 * XML-serializable pair of object and method numbers that names one preset member, written as the
 * oid and mid attributes. Unlike ArchiveEntityMemberInfoItem, it has no layer.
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
