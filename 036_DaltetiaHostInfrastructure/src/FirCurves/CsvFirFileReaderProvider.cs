/*
 * Reads a .csv or .txt file of tap values into a FirCurveFile. ReadFile collects every line, hands
 * each one to a fresh StringToDoubleArrayProvider export and joins the numbers in file order, so
 * taps may be split across lines or several to a line. Latency is fixed at zero and marked
 * changed. Any failure after the file is opened is logged through the event aggregator and turned
 * into a FirCurveFile that holds only a FileReadError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Properties;
using LogInformation = Daltetia.Diagnostics.LogInformation;

namespace Daltetia.Host.Infrastructure.FirCurves
{
    [Export(typeof(IFirFileReaderProvider))]
    [FirFileReaderProviderMetadata(new[]{ ".csv", ".txt" })]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CsvFirFileReaderProvider : IFirFileReaderProvider
    {
        private readonly ExportFactory<StringToDoubleArrayProvider> _converter;
        private readonly IEventAggregator _eva;
        [ImportingConstructor]
        public CsvFirFileReaderProvider(IEventAggregator eva, ExportFactory<StringToDoubleArrayProvider> converter)
        {
            _eva = eva;
            _converter = converter;
        }

        public FirCurveFile ReadFile(string fileName)
        {
            var firFile = new FirCurveFile { FileName = fileName};
            // File.OpenText sits outside the try, so errors from opening the file, such as a
            // missing file, are not caught here and reach the caller.
            using (var sr = File.OpenText(fileName))
            {
                try
                {
                    var tapValues = new List<double>();
                    firFile.Controls = new FirControls
                    {
                        Name = new FirControlsData(),
                        Data = new FirControlsData(),
                        Latencies = new FirControlsData()
                    };
                    firFile.Controls.Latencies.Parameter = 0;
                    firFile.Controls.Latencies.Changed = true;
                    List<string> allLines = new List<string>();
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        allLines.Add(line);
                    }

                    // An empty file is not an error: it yields an empty TapValues array with the
                    // zero latency already set.
                    if (allLines.Count == 0)
                    {
                        firFile.TapValues = tapValues.ToArray();
                        return firFile;
                    }

                    // Disposing the export releases the non-shared parser once all lines are
                    // parsed. A line such as "0.1;0.2" adds two taps, while "1,5" adds one tap of
                    // 1.5.
                    using (var parser = _converter.CreateExport())
                    {
                        foreach (var eachLine in allLines.Where(line => line != null))
                        {
                            tapValues.AddRange(parser.Value.Parse(eachLine));
                        }
                    }

                    firFile.TapValues = tapValues.ToArray();
                    return firFile;
                }
                catch (Exception e)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = $"An error occurred while trying to read the fir file. File name: [{fileName}]", Details = e.ToString()
                    });
                    // The error result is a new object, so it carries no FileName or Controls;
                    // callers must check Error rather than TapValues.
                    var firFileWithError = new FirCurveFile
                    {
                        Error = new FileReadError
                        {
                            ErrorReason = TechnicalMessages.FileFormatNotRecognized
                        }
                    };
                    return firFileWithError;
                }
            }
        }
    }
}
