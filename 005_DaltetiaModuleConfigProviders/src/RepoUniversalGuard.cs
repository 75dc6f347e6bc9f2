/*
 * Checks that a preset has output channels, an input channel, and an authorisation whose account
 * id belongs to a known OEM. The permitted OEM ids are read from the branding provider once, when
 * the guard is built. Both public overloads run the same checks in the same order: output
 * channels, then input channel, then authorisation. The first check that fails throws, carrying
 * the caller's parameter name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Branding;

namespace Daltetia.ModuleConfig.Providers
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class RepoUniversalGuard
  {
    private ReadOnlyCollection<string> _permittedOemId;

    [ImportingConstructor]
    public RepoUniversalGuard(IOemBrandingInfoProvider branding)
    {
      var oems = branding.Fetch();
      // The ids are copied into a read-only list, so later changes to branding do not affect this
      // instance.
      _permittedOemId = oems.Select(i => i.Id).ToList().AsReadOnly();
    }

    public void Assert(NewDriveModuleLibraryPreset preset, string paramName)
    {
      if (preset == null)
      {
        throw new ArgumentNullException(paramName);
      }
      Assert(preset.OutputChannels, paramName);
      Assert(preset.InputChannel, paramName);
      Assert(preset.Authorisation, paramName);
    }
    
    public void Assert(IDriveModuleLibraryPreset preset, string paramName)
    {
      if (preset == null)
      {
        throw new ArgumentNullException(paramName);
      }
      Assert(preset.OutputChannels, paramName);
      Assert(preset.InputChannel, paramName);
      Assert(preset.Authorisation, paramName);
    }

    private void Assert(AuthorisationInfo authorisation, string paramName)
    {
      if (authorisation == null || string.IsNullOrEmpty(authorisation.AccountId))
      {
        throw new ArgumentException(Properties.Resources.AuthorisationExpected, paramName);
      }
      // Contains uses ordinal string comparison, so the account id must match a permitted OEM id
      // exactly, including letter case.
      if (!_permittedOemId.Contains(authorisation.AccountId))
      {
        var ex = new UnauthorizedAccessException(string.Format(Properties.Resources.OemNotRecognisedExMsg, authorisation.AccountId));
        // The failing account, source repository id and parameter name are added to the
        // exception's Data for diagnosis.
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
      // A collection that exists but is empty fails the same way as a null one.
      if (outputChannels == null || !outputChannels.Any())
      {
        throw new ArgumentException(Properties.Resources.OutputChannelsExpected, paramName);
      }
    }

  }


}
