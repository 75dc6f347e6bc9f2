/*
 * Shows a rectangular indicator painted into a single DrawingVisual child: it is filled with
 * OnBrush while IsOn is true and with OffBrush otherwise. IsOn follows a smoothed level. While the
 * element is visible and the smoother reports metering, the element is registered with
 * MeterRenderCoordinator, and each tick calls RenderMeterFrame to compare the level with
 * OnThreshold. Repaints are queued on the dispatcher at Render priority and read _rectangle, which
 * only OnRenderSizeChanged sets. _isOnStateAltered marks a repaint owed while the element was
 * hidden or unloaded; the next load, visibility change or resize pays it off.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;


namespace Daltetia.Controls;


public sealed class LEDIndicatorElement : FrameworkElement, IMeterRenderTarget
{
    public static readonly DependencyProperty SmoothedMeterLevelProperty = DependencyProperty.Register(nameof(SmoothedMeterLevel), typeof(ISmoothedMeterLevel), typeof(LEDIndicatorElement), new(null, MeterLevelChanged));
    public static readonly DependencyProperty OnThresholdProperty = DependencyProperty.Register(nameof(OnThreshold), typeof(double), typeof(LEDIndicatorElement), new(0.0D));
    public static readonly DependencyProperty OnBrushProperty = DependencyProperty.Register(nameof(OnBrush), typeof(Brush), typeof(LEDIndicatorElement), new(DefaultBrushes.ProtectionLEDBrush));
    public static readonly DependencyProperty OffBrushProperty = DependencyProperty.Register(nameof(OffBrush), typeof(Brush), typeof(LEDIndicatorElement), new(DefaultBrushes.BackgroundBrush));

    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(LEDIndicatorElement), new(false, SetOnOffState));
    private readonly DrawingVisual _ledVisual;
    private readonly VisualCollection _visualChildren;
    /// <summary>
    /// True when the painted state may not match IsOn; it starts true so that the first visible
    /// resize paints.
    /// </summary>
    private bool _isOnStateAltered;
    private Rect _rectangle;
    private ISmoothedMeterLevel _smoother;
    /// <summary>
    /// Tracks whether this element is registered with the coordinator, so that Register and
    /// Unregister stay paired.
    /// </summary>
    private bool _isObserving;

    public LEDIndicatorElement()
        : base()
    {
        _isOnStateAltered = true;
        _ledVisual = new();
        _visualChildren = new(this)
        {
            _ledVisual
        };

        IsHitTestVisible = true;
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;

        IsVisibleChanged += Element_IsVisibleChanged;
        Unloaded += Element_Unloaded;
        Loaded += Element_Loaded;
    }

    private void Element_Loaded(object sender, RoutedEventArgs e)
    {
        if (IsVisible)
        {
            _isOnStateAltered = false;

            if (IsOn)
            {
                DrawOn();
            }
            else
            {
                DrawOff();
            }
        }

        CheckObservance();
    }

    private void Element_Unloaded(object sender, RoutedEventArgs e)
    {
        // Marking the state as altered forces a repaint when the element is shown again.
        // Unregister does nothing if the element was never registered.
        _isOnStateAltered = true;
        _isObserving = false;

        MeterRenderCoordinator.Instance.Unregister(this);
    }

    private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Repaints only if a change happened while the element was hidden; otherwise the visual
        // already matches IsOn.
        if (IsVisible && _isOnStateAltered)
        {
            _isOnStateAltered = false;

            if (IsOn)
            {
                DrawOn();
            }
            else
            {
                DrawOff();
            }
        }

        CheckObservance();
    }

    private void CheckObservance()
    {
        // IsMetering is read only here. A smoother that starts or stops metering is therefore
        // picked up on the next load, visibility change or SmoothedMeterLevel change, not by
        // itself.
        bool shouldObserve = _smoother != null && _smoother.IsMetering;

        if (!_isObserving && shouldObserve && IsVisible)
        {
            _isObserving = true;

            MeterRenderCoordinator.Instance.Register(this);
        }
        else if (_isObserving && (!shouldObserve || !IsVisible))
        {
            _isObserving = false;

            MeterRenderCoordinator.Instance.Unregister(this);
        }
    }

    public void RenderMeterFrame(long timestamp)
    {
        // The field is read once into a local, so the null check and the call use the same
        // instance.
        ISmoothedMeterLevel smoother = _smoother;
        if (smoother is null)
        {
            return;
        }

        // The comparison is strict: with OnThreshold 0.0, a level of 0.0 is off and 0.01 is on.
        // SetCurrentValue leaves any binding on IsOn in place, and skipping equal values avoids a
        // property write on every tick.
        bool target = smoother.GetLevel(timestamp) > OnThreshold;
        if (target != IsOn)
        {
            SetCurrentValue(IsOnProperty, target);
        }
    }

    public ISmoothedMeterLevel SmoothedMeterLevel
    {
        get => (ISmoothedMeterLevel)GetValue(SmoothedMeterLevelProperty);
        set => SetValue(SmoothedMeterLevelProperty, value);
    }
    private static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var owner = (LEDIndicatorElement)d;

        // Unregistering first lets CheckObservance decide from scratch against the new smoother,
        // registering again if it is metering and the element is visible.
        if (owner._isObserving)
        {
            owner._isObserving = false;

            MeterRenderCoordinator.Instance.Unregister(owner);
        }

        owner._smoother = e.NewValue as ISmoothedMeterLevel;

        owner.CheckObservance();
    }


    public double OnThreshold
    {
        get => (double)GetValue(OnThresholdProperty);
        set => SetValue(OnThresholdProperty, value);
    }


    private void DrawOn()
    {
        // The size is read when the queued action runs, so the latest _rectangle is used;
        // RenderOpen replaces whatever the visual drew before.
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            using var ctx = _ledVisual.RenderOpen();

            ctx.DrawRectangle(OnBrush, null, new Rect(0, 0, _rectangle.Width, _rectangle.Height));
        }), DispatcherPriority.Render);
    }


    private void DrawOff()
    {
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            using var ctx = _ledVisual.RenderOpen();

            ctx.DrawRectangle(OffBrush, null, new Rect(0, 0, _rectangle.Width, _rectangle.Height));
        }), DispatcherPriority.Render);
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


    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }


    private static void SetOnOffState(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var instance = (LEDIndicatorElement)d;

        // Set first so that a change made while hidden is remembered; when the element is visible,
        // the flag is cleared and the new value is painted at once.
        instance._isOnStateAltered = true;

        if (instance.IsVisible)
        {
            instance._isOnStateAltered = false;

            if (e.NewValue is bool b && b)
            {
                instance.DrawOn();
            }
            else
            {
                instance.DrawOff();
            }
        }
    }

    /// <summary>
    /// These overrides expose the DrawingVisual to WPF as this element's only child, so that it
    /// gets rendered.
    /// </summary>
    protected override int VisualChildrenCount => _visualChildren.Count;

    protected override Visual GetVisualChild(int index) => _visualChildren[index];

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        _rectangle = new Rect(0.0D, 0.0D, sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);

        if (!IsVisible)
        {
            return;
        }

        // A resize repaints even without a state change, because the painted rectangle still has
        // the old size.
        if (_isOnStateAltered || sizeInfo.WidthChanged || sizeInfo.HeightChanged)
        {
            _isOnStateAltered = false;

            if (IsOn)
            {
                DrawOn();
            }
            else
            {
                DrawOff();
            }
        }
    }
}
