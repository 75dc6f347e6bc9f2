/*
 * Carries EQ parameters for clipboard transfer, and XML serialization can handle the output and
 * input derived types. The data constructor records the source device along with the current
 * user's hide level and OEM id. The parameterless constructor, which XmlSerializer requires,
 * leaves UserInfo and EqParameters null.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.Security;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.TuneDriveModule.Module.Providers
{
  [Serializable]
  [XmlInclude(typeof(OutputEqClipboardData))]
  [XmlInclude(typeof(InputEqClipboardData))]
  public abstract class EqClipboardDataTransferObjectBase
  {
    public EqClipboardDataTransferObjectBase(IDeviceInfo deviceInfo, IReadOnlyList<EntityGroupBase> parameters)
    {
      DeviceInfo = new SourceDeviceInfoTransferData(deviceInfo);
      UserInfo = new UserSecurityPrincipalDataInfoTransferData()
      {
        HideLevel = CurrentUserSecuityPrincipal.HideLevel,
        OemId = CurrentUserSecuityPrincipal.OemInfo.Id
      };

      EqParameters = parameters;
    }

    public EqClipboardDataTransferObjectBase()
    {
      DeviceInfo = new SourceDeviceInfoTransferData();
    }

    public SourceDeviceInfoTransferData DeviceInfo { get; set; }
    public UserSecurityPrincipalDataInfoTransferData UserInfo { get; set; }
    public byte[] EqParamsClipboardData { get; set; }
    /// <summary>
    /// Excluded from XML, so a deserialized instance has this list null until it is set afterward.
    /// </summary>
    [XmlIgnore]
    public IReadOnlyList<EntityGroupBase> EqParameters { get; set; }
  }
}
