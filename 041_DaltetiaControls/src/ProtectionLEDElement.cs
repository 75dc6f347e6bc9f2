/*
 * Shows an indicator painted into one DrawingVisual child: it is filled with OnBrush after the
 * observer raises Active and with OffBrush after Inactive. The element subscribes to the
 * observer's events only while visible and loaded, and each new subscription calls Emit so that
 * the observer raises its current state again. Handlers queue the paint at Render priority and
 * drop it when the sender is no longer the current Observer. A resize also calls Emit, because the
 * painted rectangle keeps its old size until the next event.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;


namespace Daltetia.Controls;


public sealed class ProtectionLEDElement : FrameworkElement
{
    public static readonly DependencyProperty OnBrushProperty = DependencyProperty.Register(nameof(OnBrush), typeof(Brush), typeof(ProtectionLEDElement), new(DefaultBrushes.ProtectionLEDBrush));
    public static readonly DependencyProperty OffBrushProperty = DependencyProperty.Register(nameof(OffBrush), typeof(Brush), typeof(ProtectionLEDElement), new(DefaultBrushes.BackgroundBrush));
    public static readonly DependencyProperty ObserverProperty = DependencyProperty.Register(nameof(Observer), typeof(IProtectionMeterObserver), typeof(ProtectionLEDElement), new(null, ObserverChanged));
    private readonly DrawingVisual _ledVisual;
    private readonly VisualCollection _visualChildren;
    private Rect _rectangle;
    private bool _isObserving;

    public ProtectionLEDElement()
        :base()
    {
        _ledVisual = new();
        _visualChildren = new(this)
        {
            _ledVisual
        };

        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        IsHitTestVisible = true;

        IsVisibleChanged += Element_IsVisibleChanged;
        Unloaded += Element_Unloaded;
        Loaded += Element_Loaded;
    }

    /// <summary>
    /// Both branches need a non-null Observer; with none set, this does nothing.
    /// </summary>
    private void CheckObservance()
    {
        if (Observer != null)
        {
            if (IsVisible && !_isObserving)
            {
                _isObserving = true;

                Observer.Active += Observer_Active;
                Observer.Inactive += Observer_Inactive;

                // In case the initial state is missed, emit explicitly
                Observer.Emit();
            }
            else if (!IsVisible && _isObserving)
            {
                _isObserving = false;

                Observer.Active -= Observer_Active;
                Observer.Inactive -= Observer_Inactive;
            }
        }
    }

    /// <summary>
    /// Paints the off state first with a null sender, which DrawFromObserver always accepts. If
    /// subscribing then happens, its Emit can switch the indicator on.
    /// </summary>
    private void Element_Loaded(object sender, RoutedEventArgs e)
    {
        // In some cases the initial state is missed.
        Observer_Inactive(null, null);
        CheckObservance();
    }

    private void Element_Unloaded(object sender, RoutedEventArgs e)
    {
        if (Observer != null)
        {
            // Removing handlers that were never added is harmless, and the next load subscribes
            // again.
            _isObserving = false;
            Observer.Active -= Observer_Active;
            Observer.Inactive -= Observer_Inactive;
        }
    }

    private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        CheckObservance();
    }

    public Brush OnBrush
    {
        get => (Brush)GetValue(OnBrushProperty);
        set => SetValue(OnBrushProperty, value);
    }


    public Brush OffBrush
    {
        get => (Brush)GetValue(OffBrushProperty);
        set => SetValue(OffBrushProperty, value);
    }


    public IProtectionMeterObserver Observer
    {
        get => (IProtectionMeterObserver)GetValue(ObserverProperty);
        set => SetValue(ObserverProperty, value);
    }


    static void ObserverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            var element = (ProtectionLEDElement)d;

            // Changes the observance to a new observer.
            var oldObserver = e.OldValue as IProtectionMeterObserver;

            // Removing the old observer's handlers and clearing the flag lets CheckObservance
            // subscribe to the new observer and call its Emit. A null new value leaves the element
            // unsubscribed.
            if (oldObserver != null)
            {
                if (oldObserver != null)
                {
                    oldObserver.Active -= element.Observer_Active;
                    oldObserver.Inactive -= element.Observer_Inactive;
                    element._isObserving = false;
                }
            }

            if (e.NewValue is IProtectionMeterObserver meterObserver)
            {
                if (meterObserver != null)
                {
                    element.CheckObservance();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void Observer_Inactive(object sender, EventArgs e)
    {
        DrawFromObserver(sender, () => OffBrush);
    }

    private void Observer_Active(object sender, ActiveProtectionChangedEventArgs e)
    {
        DrawFromObserver(sender, () => OnBrush);
    }

    private void DrawFromObserver(object sender, Func<Brush> getBrush)
    {
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            // The check runs when the queued action executes, not when the event fired, so an
            // Observer switch in between discards the paint. The brush is also read at that
            // moment.
            if (sender == null || sender == Observer)
            {
                Draw(getBrush());
            }
        }), DispatcherPriority.Render);
    }


    private void Draw(Brush brush)
    {
        // RenderOpen replaces the earlier drawing. Before the first resize, _rectangle is 0 by 0,
        // so nothing visible is drawn.
        using var ctx = _ledVisual.RenderOpen();

        ctx.DrawRectangle(brush, null, new Rect(0, 0, _rectangle.Width, _rectangle.Height));
    }

    protected override int VisualChildrenCount => _visualChildren.Count;

    protected override Visual GetVisualChild(int index) => _visualChildren[index];

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        _rectangle = new(0.0D, 0.0D, ActualWidth, ActualHeight);

        if (IsVisible)
        {
            Observer?.Emit();
        }
    }
}
