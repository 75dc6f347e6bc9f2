/*
 * Serializable record of a repository Guid and an account id, plus an obsolete password attribute
 * that XML still reads and writes.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Xml.Serialization;

	[Serializable]
	public sealed class AuthorisationInfo : ICloneable {
		[XmlAttribute]
		[Obsolete("Use AccountId instead")]
		public string DevicePassword { get; set; }

		[XmlAttribute]
		public Guid SourceRepositoryId { get; set; }

		[XmlAttribute]
		public string AccountId { get; set; }

		/// <summary>
		/// The clone never copies DevicePassword; it sets a fixed literal there and copies the
		/// other two values.
		/// </summary>
		public object Clone() {
			return new AuthorisationInfo {
				DevicePassword = "obsolete",
				SourceRepositoryId = SourceRepositoryId,
				AccountId = AccountId
			};
		}
	}
}
