/*
 * Pushes a control's Text binding to its source when Enter is released, without waiting for the
 * binding's own update trigger, and then selects the control's text. It looks for a single Binding
 * on TextBox.TextProperty first and falls back to a MultiBinding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.Core.Behaviors
{
    public sealed class UpdateBindingSourceOnEnterKeyPressedBehaviour : Behavior<Control>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyUp -= AssociatedObject_KeyUp;
        }


        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // The lookup always uses TextBox.TextProperty, so on a control where that property
                // is not bound, neither lookup finds an expression.
                var bindingExpression = BindingOperations.GetBindingExpression(AssociatedObject, TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                    SelectAll();
                }
                else
                {
                    var multiBindingExpression = BindingOperations.GetMultiBindingExpression(AssociatedObject, TextBox.TextProperty);
                    if (multiBindingExpression != null)
                        multiBindingExpression.UpdateSource();
                    SelectAll();
                }
            }
        }

        /// <summary>
        /// Only a TextBox or a PasswordBox has its text selected; any other control is left
        /// unchanged.
        /// </summary>
        private void SelectAll()
        {
            if (AssociatedObject is TextBox tb)
                tb.SelectAll(); 
            else
            {
                if(AssociatedObject is PasswordBox pb)
                    pb.SelectAll();
            }
        }
    }
}
