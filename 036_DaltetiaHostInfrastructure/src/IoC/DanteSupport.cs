/*
 * Flags-marked enum of five Dante support states, with explicit values from 1 through 5.
 */
using System;

namespace Daltetia.Host.Infrastructure.IoC;

[Flags]
public enum DanteSupport {
    DanteIndependent = 1,
    NoDanteCard = 3,
    DanteDisabled = 2,
    DanteEnabled = 4,
    DanteCardInstalled = 5
}
