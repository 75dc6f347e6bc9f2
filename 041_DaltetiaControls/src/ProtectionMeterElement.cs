/*
 * Shows a protection level as a bar in its own DrawingVisual, with an optional background visual
 * filled by BackgroundBrush. The element subscribes to the observer's Active and Inactive events
 * only while visible and loaded, and calls Emit on each new subscription to get the current state.
 * Active paints the bar from the event's Ratio and Inactive clears it. Both queue their work at
 * Render priority and read _rectangle, which OnRenderSizeChanged computes with pixel alignment. A
 * resize repaints only the background; the bar keeps its old size until the next event.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Daltetia.Controls;

/// <summary>
/// A bar whose height is the event Ratio times the available height, growing down from the top
/// edge; Inactive empties it. When a background visual exists, it is inserted before the meter
/// visual and so renders below it.
/// </summary>
public sealed class ProtectionMeterElement : FrameworkElement
{
    public static readonly DependencyProperty ObserverProperty = DependencyProperty.Register(nameof(Observer), typeof(IProtectionMeterObserver), typeof(ProtectionMeterElement), new (null, OnObserverChanged));
    public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register(nameof(BackgroundBrush), typeof(Brush), typeof(ProtectionMeterElement),
        new FrameworkPropertyMetadata(
            DefaultBrushes.BackgroundBrush,
            FrameworkPropertyMetadataOptions.AffectsRender,
            OnBackgroundBorderBrushChanged,
            CoerceBackgrounBrush));

    /// <summary>
    /// True exactly while _backgroundVisual is non-null and present in _visualChildren.
    /// </summary>
    private bool _drawBackgound;
    private DrawingVisual _backgroundVisual;
    private Rect _rectangle;
    private bool _isRectangleEmpty;
    private bool _observing;
    private readonly Brush _meterBrush;
    private readonly DrawingVisual _meterLevelVisual;
    private readonly VisualCollection _visualChildren;

    public ProtectionMeterElement()
        : base()
    {
        IsHitTestVisible = true;
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
        _meterBrush = DefaultBrushes.ProtectionMeterBrush;
        _meterLevelVisual = new();
        _visualChildren = new(this)
        {
            _meterLevelVisual
        };

        // Called directly because a property-changed callback does not run for the default value,
        // so the default background would otherwise never get a visual.
        ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);

        IsVisibleChanged += Element_IsVisibleChanged;
        Unloaded += Element_Unloaded;
        Loaded += Element_Loaded;
    }

    private void CheckObservance()
    {
        if (Observer != null)
        {
            if (IsVisible && !_observing)
            {
                _observing = true;

                Observer.Inactive += Observer_Inactive;
                Observer.Active += Observer_Active;

                // In case the initial state is missed, emit explicitly
                Observer.Emit();
            }
            else if (_observing && !IsVisible)
            {
                _observing = false;

                Observer.Inactive -= Observer_Inactive;
                Observer.Active -= Observer_Active;
            }
        }
    }

    private void Element_Loaded(object sender, RoutedEventArgs e)
    {
        CheckObservance();
    }

    private void Element_Unloaded(object sender, RoutedEventArgs e)
    {
        if (Observer != null)
        {
            _observing = false;
            Observer.Inactive -= Observer_Inactive;
            Observer.Active -= Observer_Active;
        }
    }

    private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        CheckObservance();
    }

    public IProtectionMeterObserver Observer
    {
        get => (IProtectionMeterObserver)GetValue(ObserverProperty);
        set => SetValue(ObserverProperty, value);
    }

    public Brush BackgroundBrush
    {
        get => (Brush)GetValue(BackgroundBrushProperty);
        set => SetValue(BackgroundBrushProperty, value);
    }

    private static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
    {
        // Returns the value unchanged, so every brush, null included, is accepted.
        return baseValue;
    }

    private static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var element = (ProtectionMeterElement)d;
        var brush = (Brush)e.NewValue;

        element.ConfigureBackgroundVisual(brush);
    }

    private void ConfigureBackgroundVisual(Brush brush)
    {
        if (_drawBackgound)
        {
            // Remove the visual
            _drawBackgound = false;
            _visualChildren.Remove(_backgroundVisual);
        }

        // Brush does not overload ==, so only the shared Brushes.Transparent instance counts as no
        // background; a separately created transparent brush still gets a visual.
        bool background = brush != null && brush != System.Windows.Media.Brushes.Transparent;

        if (background)
        {
            // A new visual is made each time, so a replaced one carries none of the old drawing.
            _backgroundVisual = new();

            _visualChildren.Insert(0, _backgroundVisual);

            _drawBackgound = true;
        }
        else
        {
            _drawBackgound = false;
            _backgroundVisual = null;
        }

        RedrawBackground();
    }

    static void OnObserverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            var element = (ProtectionMeterElement)d;

            // Changes the observance to a new observer.
            var oldObserver = e.OldValue as IProtectionMeterObserver;

            if (oldObserver != null)
            {
                // Clearing the flag and removing the old handlers lets CheckObservance subscribe
                // to the new observer and call its Emit. A null new value leaves nothing
                // subscribed.
                if (oldObserver != null)
                {
                    element._observing = false;

                    oldObserver.Inactive -= element.Observer_Inactive;
                    oldObserver.Active -= element.Observer_Active;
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

    private void Observer_Active(object sender, ActiveProtectionChangedEventArgs e)
    {
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            // The height is Ratio times the inset height; for example, 0.25 of 49.6 gives 12.4.
            // Math.Max keeps a negative ratio from producing a negative height, which Rect
            // rejects; ratios above 1 are not clamped.
            var height = System.Math.Max(0, _rectangle.Height * e.Ratio);

            using DrawingContext ctx = _meterLevelVisual.RenderOpen();

            ctx.DrawRectangle(_meterBrush, null, new Rect(_rectangle.Left, _rectangle.Top, _rectangle.Width, height));
        }), DispatcherPriority.Render);
    }

    private void Observer_Inactive(object sender, EventArgs e)
    {
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            using DrawingContext ctx = _meterLevelVisual.RenderOpen();

            // Drawing a zero-size transparent rectangle replaces the bar with nothing visible.
            ctx.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(_rectangle.Left, _rectangle.Top, 0, 0));
        }), DispatcherPriority.Render);
    }

    protected override int VisualChildrenCount => _visualChildren.Count;

    protected override Visual GetVisualChild(int index) => _visualChildren[index];

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // The bar and the background use the half-pixel inset rectangle, not the raw bounds.
        var d = new Rect(0, 0, ActualWidth, ActualHeight);

        var provider = new PixelAlignedShapesProvider();
        _rectangle = provider.GetRect(this, d);
        // Cached so that RedrawBackground can skip drawing when the layout rectangle is empty.
        _isRectangleEmpty = _rectangle.IsEmpty;

        RedrawBackground();

        base.OnRenderSizeChanged(sizeInfo);
    }

    private void RedrawBackground()
    {
        if (!_drawBackgound || _isRectangleEmpty)
        {
            return;
        }

        // Copied into a local so the queued action paints the visual that exists now, even if
        // ConfigureBackgroundVisual replaces or clears the field before it runs. The rectangle and
        // brush are read when the action runs.
        var backgroundVisual = _backgroundVisual;

        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            using DrawingContext ctx = backgroundVisual.RenderOpen();

            ctx.DrawRectangle(BackgroundBrush, null, _rectangle);
        }), DispatcherPriority.Render);
    }
}
