/*
 * An unchangeable record pairing a repository id with an account id and an origin description.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
  internal sealed class RepoInfo
  {
    public Guid RepositoryId { get; }
    public string AccountId { get; }
    public string OriginInfo { get; }

    public RepoInfo(Guid repositoryId, string accountId, string originInfo)
    {
      RepositoryId = repositoryId;
      AccountId = accountId;
      OriginInfo = originInfo;
    }
  }
}
