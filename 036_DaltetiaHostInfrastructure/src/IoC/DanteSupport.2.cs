/*
 * Flags enum of Dante support states, read through the device feature export metadata.
 */
namespace Daltetia.Host.Infrastructure.IoC;

using System;

[Flags]
public enum DanteSupport
{
    DanteCardInstalled = 5,
    NoDanteCard = 3,
    DanteEnabled = 4,
    DanteDisabled = 2,
    DanteIndependent = 1,
}
