using System;

namespace Daltetia.Host.Infrastructure.Providers.Groups;

/// <summary>
/// How the gateway reads the layout — construction-time options.
/// </summary>
internal sealed class GroupsGatewayOptions
{
  /// <summary>
  /// The per-device layer-read budget.
  /// </summary>
  public TimeSpan LayerReadTimeout { get; init; } = TimeSpan.FromSeconds(20);

  /// <summary>
  /// The per-device audit layer-read budget.
  /// </summary>
  public TimeSpan AuditLayerReadTimeout { get; init; } = TimeSpan.FromSeconds(3);

  /// <summary>
  /// The observation window for the audit's reads.
  /// </summary>
  public TimeSpan AuditObservationBudget { get; init; } = TimeSpan.FromSeconds(10);

  /// <summary>
  /// Whether every slot is read back, not only the known ones.
  /// </summary>
  public bool SweepAllSlots { get; init; }

  /// <summary>
  /// Whether unnamed slots are also probed when opening.
  /// </summary>
  public bool ProbeUnnamedSlots { get; init; } = true;

  /// <summary>
  /// Whether a firmware flush is requested after the per-device layer read.
  /// </summary>
  public bool RequestFirmwareFlush { get; init; } = true;
}
