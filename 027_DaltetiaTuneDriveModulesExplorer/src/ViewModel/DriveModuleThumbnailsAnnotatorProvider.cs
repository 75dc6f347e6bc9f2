using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Thumbnails;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

/// <summary>
/// Gives a drive module tile its EQ and crossover thumbnails from the thumbnail curve factories.
/// Annotate runs again whenever a route is added, so only the channels that have no thumbnail yet
/// get one.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class DriveModuleThumbnailsAnnotatorProvider
{
    private readonly IInputEqThumbnailCurveFactory _inputEqFactory;
    private readonly IOutputEqThumbnailCurveFactory _outputEqFactory;
    private readonly IOutputXOverThumbnailCurveFactory _xoverFactory;
    private readonly IThumbnailCurvesGraphingConfiguration _configuration;

    [ImportingConstructor]
    public DriveModuleThumbnailsAnnotatorProvider(IInputEqThumbnailCurveFactory inputEqFactory,
        IOutputEqThumbnailCurveFactory outputEqFactory,
        IOutputXOverThumbnailCurveFactory xoverFactory,
        IThumbnailCurvesGraphingConfiguration configuration)
    {
        _inputEqFactory = inputEqFactory;
        _outputEqFactory = outputEqFactory;
        _xoverFactory = xoverFactory;
        _configuration = configuration;
    }

    public void Annotate(DriveModuleViewModelBase module)
    {
        // A Dante direct input has no EQ of its own, so only an input DSP gets input thumbnails.
        var input = module.InputDsp as InputDspViewModel;
        if (input != null)
        {
            input.EqThumbnail ??= new InputChannelEqThumbnailCurveViewModel(_inputEqFactory.Create(module.Subject));
            input.XoverThumbnail ??= new InputChannelXoverThumbnailCurveViewModel(_configuration.XoverChartStyle);
        }

        foreach (var channel in module.Channels)
        {
            if (channel.EqThumbnail == null)
            {
                var eq = _outputEqFactory.Create(channel.Subject);
                channel.EqThumbnail = new OutputChannelEqThumbnailCurveViewModel(
                    new ObservableCollection<ThumbnailResponseCurveBase> { eq.Curve }, eq.ChartStyle, eq.Calculators);
            }

            if (channel.XoverThumbnail == null)
            {
                var xover = _xoverFactory.Create(channel.Subject);
                channel.XoverThumbnail = new OutputChannelXoverThumbnailCurveViewModel(channel,
                    new ObservableCollection<ThumbnailResponseCurveBase> { xover.Curve }, xover.ChartStyle,
                    xover.HighPassCalculator, xover.LowPassCalculator);
            }

            // The input's crossover thumbnail shows every output's crossover on one chart. A curve
            // draws into one shape, so the input gets a curve of its own for each output.
            input?.XoverThumbnail.TryAdd(channel, () => _xoverFactory.Create(channel.Subject).Curve);
        }
    }
}
