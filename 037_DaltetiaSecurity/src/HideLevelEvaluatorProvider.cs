using System;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Security.Properties;

namespace Daltetia.Security
{
    /// <summary>
    /// Objeto que se encarga de desencadenar la funcionalidad visual oculatar o visualizar de acuerdo a las credenciales del usuario
    /// </summary>
    [Export(typeof(HideLevelEvaluatorProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class HideLevelEvaluatorProvider : IDisposable
    {
        /// <summary>
        /// Método que regresa un arreglo de enteros con los niveles de oculatmientos de la funcionalidad
        /// </summary>
        public Func<int[]> FetchState;
        /// <summary>
        /// Método de la funcionalidad que se invocará si se establece funcionalidad como "oculta"
        /// </summary>
        public Action MakeHidden;
        /// <summary>
        /// Método de la funcionalidad que se invocará si se establece funcionalidad como "visible"
        /// </summary>
        public Action MakeVisible;
        /// <summary>
        /// Identificador del proveedor del dispositivo. Para poder desbloqueo de la funcionalidad sin sesión iniciada
        /// </summary>
        public string DeviceOemId;
        /// <summary>
        /// The static event keeps this instance reachable until Dispose unsubscribes it.
        /// </summary>
        internal HideLevelEvaluatorProvider()
        {
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
        }
        /// <summary>
        /// Escucha los cambios del evento <see cref="CurrentUserSecuityPrincipal.SessionChanged"/> cuando se emite
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            // Unlike Evaluate, which throws, session changes before start or without FetchState
            // are silently ignored.
            if (!CurrentUserSecuityPrincipal.IsStarted) return;
            if (FetchState == null) return;
            EvaluateHides();
        }
        /// <summary>
        /// Desencadena la inspección del estado de la funcionalidad a través del método <see cref="FetchState"/> y establece el estado de oculto o no oculto.
        /// </summary>
        public void Evaluate()
        {
            if (!CurrentUserSecuityPrincipal.IsStarted) throw new InvalidOperationException(Resources.String9);
            EvaluateHides();
        }
        internal void EvaluateHides()
        {
            // FetchState must be set. A null or empty result throws.
            var states = FetchState.Invoke();
            if (states == null || states.Length == 0) throw new InvalidOperationException(Resources.String12);
            var state = false;
            // Levels of 0 or below mean not hidden. Example: {0, 2, 1} gives {2, 1}.
            var levels = states.Where(i => i > 0).Distinct().ToList();
            if (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser)
            {
                // Default users see the feature only if no level is above 0.
                state = !levels.Any();
            }
            else
            {
                if (levels.Any())
                {
                    // Example: levels {2, 1} give 1. An OEM session with HideLevel 1 sees the
                    // feature only when DeviceOemId equals its AccountId.
                    var level = levels.Min();
                    var sameDevice = !string.IsNullOrWhiteSpace(DeviceOemId) && DeviceOemId == CurrentUserSecuityPrincipal.AccountId;
                    state = level <= CurrentUserSecuityPrincipal.HideLevel && sameDevice;
                }
                else
                {
                    // With no positive level, the feature is visible to any signed-in type,
                    // whatever the device.
                    state = true;
                }
            }
            if (state)
            {
                MakeVisible?.Invoke();
            }
            else
            {
                MakeHidden?.Invoke();
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cleared so that a late SessionChanged finds FetchState null and returns.
                    MakeVisible = null;
                    MakeHidden = null;
                    FetchState = null;
                    CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Elimina el objeto de la memoria
        /// </summary>
        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
