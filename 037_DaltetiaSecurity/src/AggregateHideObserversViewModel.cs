/*
 * Combines several hide observers into one flag that is true while any of them is concealed. The
 * factory fills items, subscribes HideChanged to each item's PropertyChanged and sets _safeEval.
 * Every change reruns that delegate, whose callback stores the result through SetProperty so that
 * HasConcealedMembers raises change notification.
 */
namespace Daltetia.Security
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Prism.Mvvm;
    
    internal sealed class AggregateHideObserversViewModel : BindableBase, IAggregateHideObservers, IDisposable
    {
        internal List<IHideObserver> items;

        internal HideAggregateEvalWithUpdateDelegate _safeEval; 

        internal bool _isConcealed;

        public bool HasConcealedMembers => this._isConcealed;
        
        public void Dispose()
        {
            foreach (var i in this.items)
            {
                i.PropertyChanged -= this.HideChanged;
            }

            this.items.Clear();
        }

        public void HideChanged(object sender, PropertyChangedEventArgs e)
        {
            this._safeEval(
                this,
                (eval) => this.SetProperty(ref this._isConcealed, eval, nameof(this.HasConcealedMembers)));
        }
    }
}
