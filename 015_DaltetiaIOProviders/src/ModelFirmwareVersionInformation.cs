/*
 * Root object for the firmware XML that ModelFirmwareSupported deserializes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.IO.Providers
{
    [Serializable]
    public sealed class ModelFirmwareVersionInformation
    {
        /// <summary>
        /// Maps each repeated DeviceModelFirmwareInformation element to one list entry.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DeviceModelFirmwareInformation")]
        public List<DeviceModelFirmwareInformation> DeviceModelFirmwareInformations { get; set; }
    }
}
