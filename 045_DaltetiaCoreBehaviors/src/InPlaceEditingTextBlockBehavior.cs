using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using Extensions = MahApps.Metro.Controls.Extensions;
using Behavior = System.Windows.Interactivity.Behavior<System.Windows.Controls.Control>;
using FrameworkPropertyMetadata = System.Windows.FrameworkPropertyMetadata;
using KeyboardFocusChangedEventArgs = System.Windows.Input.KeyboardFocusChangedEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Key = System.Windows.Input.Key;

namespace Daltetia.Core.Behaviors;

/// <summary>
/// Swaps between showing AssociatedObject and showing EditControl by toggling their Visibility.
/// Text is written only when an edit is committed, never while the user types.
/// </summary>
public sealed class InPlaceEditingTextBlockBehavior : Behavior
{
    /// <summary>
    /// Binds two-way by default. Turning it off forces display mode without committing what is in
    /// the text box.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(nameof(IsEnabled),
        typeof(Boolean),
        typeof(InPlaceEditingTextBlockBehavior),
        new FrameworkPropertyMetadata(true, IsEnabledControlProperty_Changed) { BindsTwoWayByDefault = true });

    /// <summary>
    /// Only true or false transitions act, and only while IsEnabled is true: true opens the editor,
    /// false commits.
    /// </summary>
    public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(nameof(IsEditing),
        typeof(Boolean),
        typeof(InPlaceEditingTextBlockBehavior),
        new PropertyMetadata(false, IsEditingControlProperty_Changed));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text),
        typeof(String),
        typeof(InPlaceEditingTextBlockBehavior),
        new UIPropertyMetadata(String.Empty));

    public static readonly DependencyProperty InterceptAllClicksProperty =
        DependencyProperty.Register(nameof(InterceptAllClicks),
        typeof(Boolean),
        typeof(InPlaceEditingTextBlockBehavior),
        new UIPropertyMetadata(false));

    public static readonly DependencyProperty HideStyleProperty = DependencyProperty.Register(nameof(HideStyle),
        typeof(Visibility),
        typeof(InPlaceEditingTextBlockBehavior),
        new UIPropertyMetadata(Visibility.Hidden));

    /// <summary>
    /// A null predicate accepts any text, including empty text.
    /// </summary>
    public static readonly DependencyProperty ValidateTextProperty = DependencyProperty.Register("ValidateText",
        typeof(Predicate<String>),
        typeof(InPlaceEditingTextBlockBehavior),
        new PropertyMetadata(null, null));

    public static readonly DependencyProperty ValidationErrorMessageProperty =
        DependencyProperty.Register(nameof(ValidationErrorMessage),
        typeof(String),
        typeof(InPlaceEditingTextBlockBehavior),
        new PropertyMetadata("Invalid value"));

    /// <summary>
    /// Static, so one brush is shared by every instance.
    /// </summary>
    private static readonly SolidColorBrush ValidationErrorBrush = new SolidColorBrush(Color.FromRgb(255, 68, 68));
    public static readonly DependencyProperty EditControlProperty = DependencyProperty.Register(nameof(EditControl),
        typeof(TextBox),
        typeof(InPlaceEditingTextBlockBehavior),
                                                new PropertyMetadata(null,
                                                                     EditControlProperty_Changed));
    /// <summary>
    /// Holds the tooltip that was in place before a validation error took over. It is meaningful
    /// only while _isShowingValidationError is true.
    /// </summary>
    private Object _savedTooltip;

    private Boolean _isShowingValidationError;

    public Boolean IsEnabled
    {
        get { return (Boolean)GetValue(IsEnabledProperty); }
        set { SetValue(IsEnabledProperty, value); }
    }

    /// <summary>
    ///     Called when the IsEnabled dependency property is changed.
    /// </summary>
    /// <param name="d"> The d. </param>
    /// <param name="e"> The e. </param>
    private static void IsEnabledControlProperty_Changed(DependencyObject        d,
                                                        DependencyPropertyChangedEventArgs e)
    {
        InPlaceEditingTextBlockBehavior control = (InPlaceEditingTextBlockBehavior)d;

        // If control disabled then reset visible state
        if (!(Boolean)e.NewValue)
        {
            if (control.AssociatedObject != null) control.AssociatedObject.Visibility = Visibility.Visible;

            // Forced to Hidden here regardless of HideStyle.
            if (control.EditControl != null) control.EditControl.Visibility = Visibility.Hidden;
        }
    }

    public Boolean IsEditing
    {
        get { return (Boolean)GetValue(IsEditingProperty); }

        set { SetValue(IsEditingProperty, value); }
    }

    /// <summary>
    ///     Called when the IsEditing dependency property is changed.
    /// </summary>
    /// <param name="d"> The d. </param>
    /// <param name="e"> The e. </param>
    private static void IsEditingControlProperty_Changed(DependencyObject        d,
                                                        DependencyPropertyChangedEventArgs e)
    {
        InPlaceEditingTextBlockBehavior control = (InPlaceEditingTextBlockBehavior)d;

        if (control.IsEnabled)
        {
            if ((Boolean)e.NewValue)

                // Transition to edit state
                control.MakeInputFocus();
            else

                // Commit any changes and transition to non-edit state
                control.CommitChanges();
        }
    }

    public String Text
    {
        get => (String)GetValue(TextProperty);

        set => SetValue(TextProperty, value);
    }

    public Boolean InterceptAllClicks
    {
        get => (Boolean)GetValue(InterceptAllClicksProperty);

        set => SetValue(InterceptAllClicksProperty, value);
    }

    public Visibility HideStyle
    {
        get => (Visibility)GetValue(HideStyleProperty);

        set => SetValue(HideStyleProperty, value);
    }

    public Predicate<String> ValidateText
    {
        get => (Predicate<String>)GetValue(ValidateTextProperty);

        set => SetValue(ValidateTextProperty, value);
    }

    public String ValidationErrorMessage
    {
        get => (String)GetValue(ValidationErrorMessageProperty);

        set => SetValue(ValidationErrorMessageProperty, value);
    }

    public TextBox EditControl
    {
        get => (TextBox)GetValue(EditControlProperty);

        set => SetValue(EditControlProperty, value);
    }

    /// <summary>
    ///     Called when the EditControl dependency property is changed.
    /// </summary>
    /// <param name="d"> The d. </param>
    /// <param name="e"> The e. </param>
    private static void EditControlProperty_Changed(DependencyObject        d,
                                                    DependencyPropertyChangedEventArgs e)
    {
        InPlaceEditingTextBlockBehavior control = (InPlaceEditingTextBlockBehavior)d;

        // Remove event handlers from old EditControl
        if (e.OldValue != null)
        {
            TextBox oldTextBox = (TextBox)e.OldValue;

            oldTextBox.LostFocus         -= control.InPlaceEditingTextBlockBehavior_LostFocus;
            oldTextBox.LostKeyboardFocus -= control.Tb_LostKeyboardFocus;
            oldTextBox.PreviewKeyDown    -= control.Tb_PreviewKeyDown;
            oldTextBox.KeyUp             -= control.Tb_KeyUp;
        }

        // Add event handlers to new EditControl
        if (e.NewValue != null)
        {
            TextBox newTextBox = (TextBox)e.NewValue;

            // LostFocus and LostKeyboardFocus both commit. A second commit from the same exit
            // finds EditControl.Text equal to Text and changes nothing.
            newTextBox.LostFocus         += control.InPlaceEditingTextBlockBehavior_LostFocus;
            newTextBox.LostKeyboardFocus += control.Tb_LostKeyboardFocus;
            newTextBox.PreviewKeyDown    += control.Tb_PreviewKeyDown;
            newTextBox.KeyUp             += control.Tb_KeyUp;
        }
    }

    private void Tb_LostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
    {
        CommitChanges();
    }

    private void Tb_PreviewKeyDown(Object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Return:
            {
                // Marked handled in the preview phase so the TextBox never processes Enter or
                // Escape itself.
                e.Handled = true;

                // Validate new text. If invalid, keep in edit state so the user can fix it.
                if (ValidateText != null && !ValidateText(EditControl.Text))
                {
                    // Show the error border and message so the user can correct their input
                    SetEditControlErrorBorder(true);
                    return;
                }

                SetEditControlErrorBorder(false);

                AssociatedObject.Visibility = Visibility.Visible;
                EditControl.Visibility = HideStyle;

                // Update bound text value with text box value
                Text = EditControl.Text;
                break;
            }

            case Key.Escape:
            {
                e.Handled = true;

                // Escape, so revert to non-edit state with the original text value.
                SetEditControlErrorBorder(false);
                // Reverting the box text before hiding it means any later LostFocus commit writes
                // back the original value, not the abandoned input.
                EditControl.Text = Text;
                AssociatedObject.Visibility = Visibility.Visible;
                EditControl.Visibility = HideStyle;
                break;
            }
        }
    }

    private void Tb_KeyUp(Object sender, KeyEventArgs e)
    {
        // Clear error border while the user is typing, Enter/Escape handle
        // their own border state in Tb_PreviewKeyDown
        if (e.Key != Key.Return && e.Key != Key.Escape) SetEditControlErrorBorder(false);
    }

    internal void InPlaceEditingTextBlockBehavior_LostFocus(Object sender,
                                                            RoutedEventArgs e)
    {
        CommitChanges();
    }

    internal void CommitChanges()
    {
        // Does nothing before attach or without an EditControl.
        if (AssociatedObject == null || EditControl == null) return;

        // Skip commit if validation rejects the new text and restore original text.
        if (ValidateText != null && !ValidateText(EditControl.Text))
        {
            EditControl.Text = Text;
        }
        else
        {
            Text = EditControl.Text;
        }

        SetEditControlErrorBorder(false);

        AssociatedObject.Visibility = Visibility.Visible;
        EditControl.Visibility = HideStyle;

        // Set this last so edit border disappears instantly
        IsEditing = false;
    }

    private void SetEditControlErrorBorder(Boolean showError)
    {
        if (EditControl == null) return;

        // Grab the control's template to locate its BaseBorder and push the error colour into it.
        if (EditControl.Template?.FindName("BaseBorder", EditControl) is Border baseBorder)
        {
            if (showError)
                baseBorder.BorderBrush = ValidationErrorBrush;
            else
                baseBorder.ClearValue(Border.BorderBrushProperty);
        }
        else
        {
            if (showError)
                EditControl.BorderBrush = ValidationErrorBrush;
            else
                EditControl.ClearValue(Control.BorderBrushProperty);
        }

        if (showError)
        {
            // Save the previous tooltip only on the first error. Otherwise a second rejected Enter
            // would save the error tooltip and restore it later.
            if (!_isShowingValidationError) _savedTooltip = EditControl.ToolTip;

            // Opened at once below the box rather than waiting for hover.
            ToolTip err = new()
            {
                Content = ValidationErrorMessage,
                PlacementTarget = EditControl,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                IsOpen = true,
            };

            EditControl.ToolTip = err;
            _isShowingValidationError = true;
        }
        else if (_isShowingValidationError)
        {
            if (EditControl.ToolTip is ToolTip err) err.IsOpen = false;

            EditControl.ToolTip = _savedTooltip;
            _savedTooltip = null;
            _isShowingValidationError = false;
        }
    }


    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.PreviewMouseDoubleClick += AssociatedObject_PreviewMouseDoubleClick;

        AssociatedObject.PreviewMouseDown += AssociatedObject_PreviewMouseDown;

        AssociatedObject.KeyUp += AssociatedObject_KeyUp;
    }


    /// <summary>
    ///     Called when the mouse is clicked outside the bounds of the control.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="e"> The e. </param>
    private void OnMouseDownOutsideElement(Object sender, MouseButtonEventArgs e)
    {
        CommitChanges();
    }

    /// <summary>
    ///     Changes from display mode to edit mode and sets focus to the edit control.
    /// </summary>
    private void MakeInputFocus()
    {
        if (AssociatedObject == null || EditControl == null) return;

        // Hide associated object before running code that needs any templates to already have been applied
        AssociatedObject.Visibility = HideStyle;

        SetEditControlErrorBorder(false);
        EditControl.Visibility = Visibility.Visible;
        EditControl.Text = Text;

        // Priority set to Background to ensure the textbox has rendered before setting focus.
        EditControl.BeginInvoke(() =>
        {
            EditControl.SelectionStart = 0;
            EditControl.SelectionLength = EditControl.Text.Length;
            EditControl.Focus();
        }, DispatcherPriority.Background);
    }

    /// <summary>
    ///     Iteratively search the parent tree until the DependencyObject matches the passed in
    ///     type.
    /// </summary>
    /// <param name="startObject"> The DependencyObject whom's parent we search. </param>
    /// <param name="type"> The type we are searching for. </param>
    private DependencyObject FindParentByType(DependencyObject startObject,
                                            Type       type)
    {
        DependencyObject currentObject = startObject;

        while (currentObject != null)
        {
            // Returns startObject itself when it already matches, and null when no ancestor
            // matches.
            if (type.IsInstanceOfType(currentObject)) break;

            // VisualTreeHelper.GetParent accepts only Visual or Visual3D. Other objects such as
            // content elements are walked through the logical tree.
            if (currentObject is Visual or System.Windows.Media.Media3D.Visual3D)

                // If 3D and using the VisualTreeHelper will cause exceptions.
                currentObject = VisualTreeHelper.GetParent(currentObject);
            else
                currentObject = LogicalTreeHelper.GetParent(currentObject);
        }

        return currentObject;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.PreviewMouseDoubleClick -= AssociatedObject_PreviewMouseDoubleClick;

        AssociatedObject.PreviewMouseDown -= AssociatedObject_PreviewMouseDown;

        AssociatedObject.KeyUp -= AssociatedObject_KeyUp;

        // EditControl stays assigned, so its handlers must be removed here to stop it committing
        // into a detached behavior.
        if (EditControl != null)
        {
            EditControl.LostFocus         -= InPlaceEditingTextBlockBehavior_LostFocus;
            EditControl.LostKeyboardFocus -= Tb_LostKeyboardFocus;
            EditControl.PreviewKeyDown    -= Tb_PreviewKeyDown;
            EditControl.KeyUp             -= Tb_KeyUp;
        }
    }

    private void AssociatedObject_PreviewMouseDown(Object sender,
                                                MouseButtonEventArgs e)
    {
        // Swallows clicks landing directly on AssociatedObject, or every click within it when
        // InterceptAllClicks is set.
        if (InterceptAllClicks || Equals(e.OriginalSource, AssociatedObject)) e.Handled = true;
    }

    private void AssociatedObject_PreviewMouseDoubleClick(Object sender,
                                                        MouseButtonEventArgs e)
    {
        // Bail if double-clicked on wrong element
        if (Equals(e.OriginalSource, AssociatedObject)) return;

        // Stop the double-click event from bubbling up to the parent (e.g. resizing the window if this is the title bar).
        e.Handled = true;

        // Start editing
        if (IsEnabled) MakeInputFocus();
    }

    private void AssociatedObject_KeyUp(Object sender,
                                        KeyEventArgs e)
    {
        // KeyUp bubbles, so F2 released on a focused element inside AssociatedObject also opens
        // editing. Like double-click, this does not set IsEditing.
        if (e.Key == Key.F2) if (IsEnabled) MakeInputFocus();
    }
}
