/*
 * Pans and zooms a single content element by driving one translate-then-scale transform from three
 * dependency properties. Each offset change refreshes the transform and then raises that axis's
 * event, while a scale change only refreshes the transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.Controls;

/// <summary>
/// Hosts content that is shifted by ContentOffsetX/ContentOffsetY (in content units) and scaled by
/// ContentScale. A change of either offset raises its Changed event (027 InViewBehaviour listens).
/// </summary>
public class ZoomAndPanControl : ContentControl
{
    /// <summary>
    /// The change callback hands OnOffsetChanged the event of its own axis; the default offset is
    /// 0.
    /// </summary>
    public static readonly DependencyProperty ContentOffsetXProperty = DependencyProperty.Register(nameof(ContentOffsetX), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.0D, (d, e) => ((ZoomAndPanControl)d).OnOffsetChanged(((ZoomAndPanControl)d).ContentOffsetXChanged)));
    public static readonly DependencyProperty ContentOffsetYProperty = DependencyProperty.Register(nameof(ContentOffsetY), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.0D, (d, e) => ((ZoomAndPanControl)d).OnOffsetChanged(((ZoomAndPanControl)d).ContentOffsetYChanged)));
    /// <summary>
    /// The default of 1 leaves content unscaled; this callback raises neither offset event.
    /// </summary>
    public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register(nameof(ContentScale), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(1.0D, (d, e) => ((ZoomAndPanControl)d).UpdateTransform()));

    /// <summary>
    /// One instance of each transform lives as long as the control and is given to each new
    /// content, so values set before content arrives already apply to it.
    /// </summary>
    private readonly TranslateTransform _translate = new();
    private readonly ScaleTransform _scale = new();

    public ZoomAndPanControl()
    {
        ClipToBounds = true;
    }

    public event EventHandler ContentOffsetXChanged;

    public event EventHandler ContentOffsetYChanged;

    public double ContentOffsetX
    {
        get => (double)GetValue(ContentOffsetXProperty);
        set => SetValue(ContentOffsetXProperty, value);
    }

    public double ContentOffsetY
    {
        get => (double)GetValue(ContentOffsetYProperty);
        set => SetValue(ContentOffsetYProperty, value);
    }

    public double ContentScale
    {
        get => (double)GetValue(ContentScaleProperty);
        set => SetValue(ContentScaleProperty, value);
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);

        if (oldContent is UIElement oldElement)
        {
            // Detaches the old content from the shared transforms so it stops following later
            // offsets.
            oldElement.RenderTransform = Transform.Identity;
        }

        if (newContent is UIElement newElement)
        {
            // Shifted first, then scaled, so an offset is in content units.
            newElement.RenderTransform = new TransformGroup { Children = { _translate, _scale } };
        }
    }

    private void OnOffsetChanged(EventHandler handler)
    {
        UpdateTransform();
        // The event fires after the transform is updated, so listeners see the new position.
        handler?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateTransform()
    {
        // Offsets are negated: with ContentOffsetX 50 and ContentScale 2, content x 60 becomes 60
        // − 50 = 10 and then 20, so content x 50 lands on the control's left edge.
        _translate.X = -ContentOffsetX;
        _translate.Y = -ContentOffsetY;
        _scale.ScaleX = ContentScale;
        _scale.ScaleY = ContentScale;
    }
}
