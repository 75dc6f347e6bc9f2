/*
 * Tracks whether one entity is concealed from the current user and at which hide level. The
 * factory wires it up. A property change on the entity runs _safeEval, which reports back through
 * Update, and a session change re-evaluates directly with _eval.
 */
namespace Daltetia.Security
{
    using System;
    using System.ComponentModel;

    using Prism.Mvvm;

    using Daltetia.Data;

    internal sealed class HideObserverViewModel<TEntityBase> : BindableBase, IHideObserver
        where TEntityBase : EntityBase
    {
        internal bool _isConcealed;
        
        internal TEntityBase _hideEntity;

        internal string _oemBrandId;

        internal Func<TEntityBase, int> _valueGetter;

        internal HideEvalDelegate _eval;
        internal HideEvalWithUpdateDelegate _safeEval;

        private int _level;
        
        public bool IsConcealed => this._isConcealed;

        public int Level => this._level;

        /// <summary>
        /// Runs on any property change of the entity, not only a change of its hide value, and
        /// reads the level fresh each time.
        /// </summary>
        internal void HideChanged(object sender, PropertyChangedEventArgs e)
        {
            this._safeEval(
                this._valueGetter(this._hideEntity),
                this._oemBrandId,
                this.Update);
        }

        private void Update(int level, bool isConcealed)
        {
            this.SetProperty(ref this._isConcealed, isConcealed, nameof(this.IsConcealed));
            this.SetProperty(ref this._level, level, nameof(this.Level));
        }

        internal void SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            var level = this._valueGetter(this._hideEntity);
            
            // Level is updated only when the concealment result changes.
            if (this.SetProperty(ref this._isConcealed, this._eval(level, this._oemBrandId), nameof(this.IsConcealed)))
            {
                this.SetProperty(ref this._level, level, nameof(this.Level));
            }
        }

        /// <summary>
        /// Unsubscribing from the static SessionChanged event matters, because that event otherwise
        /// keeps this observer reachable.
        /// </summary>
        public void Dispose()
        {
            CurrentUserSecuityPrincipal.SessionChanged -= this.SessionChanged;

            if (this._hideEntity != null)
            {
                this._hideEntity.PropertyChanged -= this.HideChanged;
            }

            this._hideEntity = null;
            this._eval = null;
            this._safeEval = null;
        }
    }
}
