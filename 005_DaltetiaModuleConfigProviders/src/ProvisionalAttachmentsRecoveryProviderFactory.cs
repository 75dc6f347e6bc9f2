/*
 * Builds a recovery provider for a set of provisional attachments by loading each attachment's
 * document from the provisional note collection.
 */
using System;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
  internal sealed class ProvisionalAttachmentsRecoveryProviderFactory
  {
    public IProvisionalAttachmentsRecoveryProvider Create(ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb attachmentsInfo, LiteDbConnection connection)
    {
      if (attachmentsInfo == null)
      {
        // A null attachments info is rejected before any provider is created.
        throw new InvalidOperationException();
      }
      var provider = new ProvisionalAttachmentsRecoveryProvider(connection, attachmentsInfo);
      foreach (var item in attachmentsInfo.Attachments)
      {
        switch (item.PresetType)
        {
          case PresetAttachmentType.TextNote:
            // Looks up the provisional note by the attachment's ResourceId and passes the result
            // to the provider unchanged.
            var doc = connection.ProvisionalPresetNoteAttachments.FindById(new BsonValue(item.ResourceId));
            provider.Add(item, doc);
            break;
          default:
            // Only text notes are handled; any other attachment type stops the whole build with
            // this exception.
            throw new NotImplementedException();
        }
      }
      return provider;
    }
  }
}
