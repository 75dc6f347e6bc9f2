/*
 * Carries an account id, a source repository id and an obsolete device password as XML attributes,
 * and Clone copies them.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    public sealed class AuthorisationInfo
        : ICloneable
    {
        [XmlAttribute]
        [Obsolete("Use AccountId instead")]
        public string? DevicePassword { get; set; }

        [XmlAttribute]
        public Guid SourceRepositoryId { get; set; }

        [XmlAttribute]
        public string AccountId { get; set; }

        public object Clone()
        {
            // The clone never carries over the source's DevicePassword and always gets the fixed
            // text "obsolete". SourceRepositoryId and AccountId are copied as they are.
            return new AuthorisationInfo()
            {
                DevicePassword = "obsolete",
                SourceRepositoryId = SourceRepositoryId,
                AccountId = AccountId
            };
        }
    }
}
