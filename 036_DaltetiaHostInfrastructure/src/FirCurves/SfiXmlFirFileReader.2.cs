/*
 * Reads a .sfi or .xml FIR file as XML into a FirCurveFile. Latency and sample rate come from
 * attributes on the root element, then from the first element of that name, then from defaults of
 * 0 and 96000. The text of the first taps element is split into doubles by a freshly created
 * StringToDoubleArrayProvider. Any failure after the file is opened is logged and turned into a
 * FirCurveFile that carries only a format-not-recognized error, so callers check Error rather than
 * catch.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Exceptions;
using Daltetia.Host.Infrastructure.Properties;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;

namespace Daltetia.Host.Infrastructure.FirCurves
{
	[Export(typeof(IFirFileReaderProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [FirFileReaderProviderMetadata(new[] { ".sfi", ".xml" })]
	internal sealed class SfiXmlFirFileReader : IFirFileReaderProvider
    {
        // A factory rather than an instance, so each read creates and disposes its own converter
        // export.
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
            var retVal = new FirCurveFile
                {
                    FileName = fileName
                };

            // The file is opened outside the try, so a missing or unreadable file throws to the
            // caller instead of yielding an error result.
            using (var fileStream = File.OpenText(fileName))
            {
				try
				{
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(fileStream.BaseStream);
				    var docElement = xmlDoc.DocumentElement;
                    retVal.Controls = new FirControls
				        {
				            Data = new FirControlsData(),
				            Name = new FirControlsData(),
				            Latencies = new FirControlsData()
				        };
					string latency = string.Empty;
					if(docElement != null && docElement.HasAttributes)
					{
					    latency = docElement.Attributes["latency"]?.Value;
						retVal.SampleRateString = docElement.Attributes["samplerate"]?.Value;
					}
					if(string.IsNullOrEmpty(latency))
					{
					    latency = xmlDoc.GetElementsByTagName("latency")[0]?.InnerText;
						if(string.IsNullOrEmpty(latency))
						{
						    latency = "0";
						}
					}
					if(string.IsNullOrEmpty(retVal.SampleRateString))
					{
						retVal.SampleRateString = xmlDoc.GetElementsByTagName("samplerate")[0]?.InnerText;
						if(string.IsNullOrEmpty(retVal.SampleRateString))
						{
							retVal.SampleRateString = "96000";
						}
					}
					// Parsed with the current culture; a value that is not an integer or falls
					// outside the short range throws and ends in the error result.
					retVal.Controls.Latencies.Parameter = short.Parse(latency);
					retVal.Controls.Latencies.Changed = true;

					// With no taps element the indexer returns null and the InnerText access
					// throws, which also lands in the catch.
					string rawTapsString = xmlDoc.GetElementsByTagName("taps")[0].InnerText;
					if(string.IsNullOrEmpty(rawTapsString))
					{
                        throw new FileReadException(TechnicalMessages.NoTapsFound);
					}
                    using (var converter = _converter.CreateExport())
                    {
                        retVal.TapValues = converter.Value.Parse(rawTapsString);

                        return retVal;
                    }

                }
				catch(Exception e)
				{
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                        {
                            Title = $"An exception was thrown while trying to read the fir file. Fir file: [{fileName}]",
                            Details = e.ToString(),
                        });

				    // The error result has no FileName, TapValues or Controls set.
				    return new FirCurveFile
				        {
				            Error = new FileReadError
				                {
				                    ErrorReason = TechnicalMessages.FileFormatNotRecognized,
				                },
				        };
				}
            }
        }
    }
}
