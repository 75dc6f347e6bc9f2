using System.Collections.Generic;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes how a channel is bridged with a partner channel
  /// </summary>
  public interface IBridgeConfiguration
  {
    /// <summary>
    /// Gets whether bridging is enabled
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Gets the partner channel
    /// </summary>
    IOutputDspModel PartnerChannel { get; }

    /// <summary>
    /// Gets the entity values of the configuration
    /// </summary>
    IReadOnlyList<EntityBase> Values { get; }
  }
}
