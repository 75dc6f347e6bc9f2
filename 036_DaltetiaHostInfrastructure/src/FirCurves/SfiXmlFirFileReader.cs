/*
 * Reads an .sfi or .xml file into a FirCurveFile. Latency and sample rate come from attributes on
 * the root element, else from the first element of that name anywhere in the document, else from
 * defaults of "0" and "96000". The text of the first taps element is parsed in one pass by a fresh
 * StringToDoubleArrayProvider export. Any failure after the file is opened, including a bad
 * latency or a missing taps element, is logged and replaced by a FirCurveFile holding only a
 * FileReadError.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Exceptions;
using Daltetia.Host.Infrastructure.Properties;
using LogInformation = Daltetia.Diagnostics.LogInformation;

namespace Daltetia.Host.Infrastructure.FirCurves
{
    [Export(typeof(IFirFileReaderProvider))]
    [FirFileReaderProviderMetadata(new[]{ ".sfi", ".xml" })]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SfiXmlFirFileReader : IFirFileReaderProvider
    {
        private readonly ExportFactory<StringToDoubleArrayProvider> _converter;
        private readonly IEventAggregator _eva;
        [ImportingConstructor]
        public SfiXmlFirFileReader(IEventAggregator eva, ExportFactory<StringToDoubleArrayProvider> converter)
        {
            _eva = eva;
            _converter = converter;
        }

        public FirCurveFile ReadFile(string fileName)
        {
            var firFile = new FirCurveFile { FileName = fileName};
            // Opening the file is outside the try, so errors from File.OpenText reach the caller
            // uncaught.
            using (var sr = File.OpenText(fileName))
            {
                try
                {
                    XmlDocument xmlDocument= new XmlDocument();
                    // A null XmlResolver stops the document from fetching external DTDs or
                    // entities while loading.
                    xmlDocument.XmlResolver = null;
                    // Loading from BaseStream lets XmlDocument detect the encoding from the XML
                    // itself rather than from the StreamReader.
                    xmlDocument.Load(sr.BaseStream);

                    XmlElement? root = xmlDocument.DocumentElement;
                    firFile.Controls = new FirControls
                    {
                        Data = new FirControlsData(),
                        Name = new FirControlsData(),
                        Latencies = new FirControlsData()
                    };
                    string latencyAfterReadIn = string.Empty;
                    if (root is { HasAttributes: true })
                    {
                        latencyAfterReadIn = root.Attributes["latency"]?.Value;
                        firFile.SampleRateString = root.Attributes["samplerate"]?.Value;
                    }

                    if (string.IsNullOrEmpty(latencyAfterReadIn))
                    {
                        // The indexer returns null when no latency element exists, so the ?.
                        // yields null and the default "0" applies.
                        latencyAfterReadIn = xmlDocument.GetElementsByTagName("latency")[0]?.InnerText;
                        if (string.IsNullOrEmpty(latencyAfterReadIn))
                        {
                            latencyAfterReadIn = "0";
                        }
                    }
                    if (string.IsNullOrEmpty(firFile.SampleRateString))
                    {
                        firFile.SampleRateString = xmlDocument.GetElementsByTagName("samplerate")[0]?.InnerText;
                        if (string.IsNullOrEmpty(firFile.SampleRateString))
                        {
                            // The default "96000" does not contain "48", so CalculateCurve will
                            // not upsample such a file.
                            firFile.SampleRateString = "96000";
                        }
                    }
                    // short.Parse applies the current culture's integer rules: "12.5" or "40000"
                    // throws, and the whole read falls to the error result.
                    firFile.Controls.Latencies.Parameter = short.Parse(latencyAfterReadIn);
                    firFile.Controls.Latencies.Changed = true;

                    // If no taps element exists, the indexer gives null and reading InnerText
                    // throws; the catch turns this into the error result, as it does for an empty
                    // taps text.
                    string? tapValues = xmlDocument.GetElementsByTagName("taps")[0]!.InnerText;
                    if (string.IsNullOrEmpty(tapValues))
                    {
                        throw new FileReadException(TechnicalMessages.NoTapsFound);
                    }
                    //Not checked for null. It means that the dependency injection is not working, which means we already have a disaster.
                    using (var parser = _converter.CreateExport())
                    {
                        // All tap numbers come from the single text block, in document order;
                        // returning inside the using still disposes the export.
                        firFile.TapValues = parser.Value.Parse(tapValues);
                        return firFile;
                    }
                }
                catch (Exception e)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = $"An exception was thrown while trying to read the fir file. Fir file: [{fileName}]", Details = e.ToString()
                    });
                    // The error result is a new object without FileName, SampleRateString or
                    // Controls.
                    return new FirCurveFile
                    {
                        Error = new FileReadError
                        {
                            ErrorReason = TechnicalMessages.FileFormatNotRecognized
                        }
                    };
                }
            }
        }
    }
}
