/*
 * Checks that a preset is complete and belongs to a permitted OEM account. The permitted OEM ids
 * are taken once from the branding provider when the guard is built. Each Assert overload checks
 * the output channels first, then the input channel, then the authorisation, so the first failing
 * check decides which exception is thrown. RepoInfo is an immutable record of a repository id, an
 * account id and origin information.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Daltetia.Branding;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class RepoInfo
    {
        public RepoInfo(Guid repositoryId, string accountId, string originInfo)
        {
            RepositoryId = repositoryId;
            AccountId = accountId;
            OriginInfo = originInfo;
        }

        public Guid RepositoryId { get; }
        public string AccountId { get; }
        public string OriginInfo { get; }
    }

    [Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class RepoUniversalGuard
	{
	    /// <summary>
	    /// Fixed at construction; branding changes made later are not seen by this instance.
	    /// </summary>
	    private ReadOnlyCollection<string> _permittedOemId; 


		[ImportingConstructor]
		public RepoUniversalGuard(IOemBrandingInfoProvider branding)
		{
		    IEnumerable<IOemInfo> oemInfo = branding.Fetch();
            _permittedOemId = oemInfo.Select(i => i.Id).ToList().AsReadOnly();
		}



		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Clarity is greater priority than refactoring")]
        public void Assert(NewDriveModuleLibraryPreset preset, string paramName)
		{
			if (preset == null)
				throw new ArgumentNullException(paramName);

			Assert(preset.OutputChannels, paramName);
			Assert(preset.InputChannel, paramName);
			Assert(preset.Authorisation, paramName);
		}


		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Clarity is greater priority than refactoring")]
		public void Assert(IDriveModuleLibraryPreset preset, string paramName)
		{
			if (preset == null)
				throw new ArgumentNullException(paramName);

			Assert(preset.OutputChannels, paramName);
			Assert(preset.InputChannel, paramName);
			Assert(preset.Authorisation, paramName);
		}

		private void Assert(AuthorisationInfo authorisation, string paramName)
		{
			// A null authorisation and an empty account id both give ArgumentException, before the
			// OEM list is consulted.
			if (authorisation == null || string.IsNullOrEmpty(authorisation.AccountId))
			{
				throw new ArgumentException(Properties.Resources.AuthorisationExpected, paramName);
			}

			// List.Contains matches ids exactly, so the comparison is case-sensitive.
			if (!_permittedOemId.Contains(authorisation.AccountId))
			{
				// The account id, the source repository id and the parameter name are attached to
				// the exception data to help with diagnosis.
				var ex = new UnauthorizedAccessException(string.Format(Properties.Resources.OemNotRecognisedExMsg, authorisation.AccountId));
				ex.Data.Add("Account Id", authorisation.AccountId);
				ex.Data.Add("Source repo ID", authorisation.SourceRepositoryId.ToString());
				ex.Data.Add("Param Name", paramName);
				throw ex;
			}
		}

		private void Assert(InputDspConfig inputChannel, string paramName)
		{
			if (inputChannel == null || inputChannel == null)
			{
				throw new ArgumentException(Properties.Resources.InputChannelsExpected, paramName);
			}
		}

		private void Assert(Collection<OutputDspConfig> outputChannels, string paramName)
		{
			// An empty collection fails just as a null one does, so at least one output channel is
			// required.
			if (outputChannels == null || !outputChannels.Any())
			{
				throw new ArgumentException(Properties.Resources.OutputChannelsExpected, paramName);
			}
		}
	}
}
