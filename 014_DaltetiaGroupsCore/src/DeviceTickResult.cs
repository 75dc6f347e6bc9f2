/*
 * Immutable record of one device's single cycle: its observed state, intents and execution result,
 * with observe and apply timings and the observe scope set at init.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Groups.Core;

/// <summary>1 装置 1 周の記録。装置が落ちてもこれが残るので test の根拠になる。</summary>
public sealed record DeviceTickResult(
    string DeviceKey,
    DeviceObservedState Observed,
    IReadOnlyList<DeviceIntent> Intents,
    ExecutionResult Execution)
{
    /// <summary>観測に費やした壁時計の時間。装置ごとに周期を分ける根拠になる (参照台帳 §2.4)。</summary>
    public TimeSpan ObserveElapsed { get; init; }

    public TimeSpan ApplyElapsed { get; init; }

    public ObserveScope Scope { get; init; }
}
