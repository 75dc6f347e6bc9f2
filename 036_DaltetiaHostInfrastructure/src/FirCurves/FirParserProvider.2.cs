/*
 * Turns the tap values already read into a FIR curve file into the data, name and latency controls
 * that are sent on, and stores the taps as floats in CurveValues. CalculateCurve converts each tap
 * to float, doubles the tap count through frequency-domain zero-stuffing when the sample-rate
 * string contains "48", packs each tap as four reversed bytes into BlobTaps, and clips the file
 * name to 24 characters. CalculateMartinAudioCurve first requires exactly 1000 taps and then runs
 * the same path with a 1000-tap limit. Every exception is logged through the event aggregator and
 * rethrown.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Exceptions;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.Math;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

// Fir file parser/calculations

// Sample rate         : 96 or 48 kHz. 
// Taps                : 768
// Max Bandwidth       : 24.000Hz or 12.000Hz
// Standard bandwidth  : 22.500Hz
// Latency             : 0 samples extra default.
//    * When applying the conversion from 48K fir to 96K fir, the added latency becomes
//      the number of samples passed through the zero-stuffing filter (192 taps)
//
namespace Daltetia.Host.Infrastructure.FirCurves
{
	/// <summary>
	/// Non-shared MEF part, so each import gets its own instance; the event aggregator it holds is
	/// used only to publish log entries.
	/// </summary>
	[Export(typeof(IFirCurveFileParserProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FirParserProvider : IFirCurveFileParserProvider
    {
        private readonly IEventAggregator _eva;

	    /// <summary>
	    /// Changes the passed file in place; maxNumTaps caps the tap count after any up-conversion
	    /// and is also handed to the zero-stuffing filter.
	    /// </summary>
	    public void CalculateCurve(ref FirCurveFile firCurveFile, int maxNumTaps = 768)
        {
			try
	        {
                // hardcoded for now - all FIRs will have 96k
                int FirRateCap = 96000;
                int FirRate_48KhzFile = 48000;
                int FirRate_96KhzFile = 96000;

                // variables setup
				var taps = 0;
				var curve = new List<float>();

	            // Each double goes through an invariant-culture string and back to float; a tap
	            // that fails to parse is logged and skipped, so taps counts only the converted
	            // values and can be smaller than TapValues.Length.
	            foreach(var tap in firCurveFile.TapValues)
				{
					// Convert the double into a float, we need that for the curver calculation.
					if(float.TryParse(tap.ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out float tapValue))
					{
	                    curve.Add(tapValue);
	                    taps++;
					}
					else
					{
					    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
					        {
					            Title = $"Unable to convert the tap value to a float value. Tap value: [{tap}]",
					        });
					}
				}

                // A file without controls gets empty data, latency and name entries so the writes
                // below have targets.
                if (firCurveFile.Controls == null)
				{
				    firCurveFile.Controls = new FirControls
				    {
				        Data = new FirControlsData(),
				        Latencies = new FirControlsData(),
				        Name = new FirControlsData(),
				    };
				}

			    // With the cap fixed at 96000 this is true exactly when the sample-rate string
			    // contains "48", e.g. "48000"; a null SampleRateString throws here and ends in the
			    // general catch.
			    bool upConversion = FirRateCap == FirRate_96KhzFile && firCurveFile.SampleRateString.Contains("48");
		    bool downConversion = FirRateCap == FirRate_48KhzFile && firCurveFile.SampleRateString.Contains("96");

                // If this file is for 48k, then end up with twice as many taps, which filter out the Nyquest frequency
                if (upConversion)
            {
		    		// Example: 384 taps from a 48 kHz file become 768, which passes the default
		    		// limit of 768; 400 taps would become 800 and throw.
		    		taps *= 2;

					if(taps > maxNumTaps)
					{
					    throw new ArgumentOutOfRangeException(TechnicalMessages.TooManyTapsFound);
					}

					// We need to zero-stuff frequency-domain style (as this behaves better)
                    var filter = new FirUpSamplingUsingFreqDomainZeroStuffing();
					// TapValues and curve are both replaced by the filter output, so the blob and
					// CurveValues below hold the up-sampled taps.
					firCurveFile.TapValues = filter.Parse(firCurveFile.TapValues, 2, (uint)maxNumTaps).ToArray();
					curve = firCurveFile.TapValues.Select(i => (float)i).ToList();
					// Latency counted in 48 kHz samples is doubled into 96 kHz samples, then the
					// filter's own added latency is added on top.
					firCurveFile.Controls.Latencies.Parameter *= 2;
					firCurveFile.Controls.Latencies.Parameter += filter.AddedLatency(firCurveFile.TapValues, 2, (uint)maxNumTaps);
					firCurveFile.Controls.Latencies.Changed = true;
                }
                else if (downConversion)
                {
                    taps /= 2;
                    Debug.Assert(false, TechnicalMessages.DownSamplingNotSupported);
                } 

                // Parameter takes the tap count here and is overwritten with the blob's byte
                // length further down.
                firCurveFile.Controls.Data.GarsanixMax = taps;
                firCurveFile.Controls.Data.Parameter = taps;
            
                //Convert List<float> to a byte array with 4 bytes per double
                var blobByte = new byte[curve.Count * 4];
                for (int i = 0; i < taps; i++)
				{
                    byte[] doubleBits = BitConverter.GetBytes(curve[i]);
                    Array.Reverse(doubleBits);

                    for (int j = 0; j < 4; j++)
                    {
                        blobByte[i * 4 + j] = doubleBits[j];
                    }
				}
            
	            firCurveFile.Controls.Data.BlobTaps = blobByte;
	            // Example: 768 taps give a 3072-byte blob, and that byte count is what Parameter
	            // ends up holding.
	            firCurveFile.Controls.Data.Parameter = blobByte.Length;
	            firCurveFile.Controls.Data.Changed = true;

                // Set the name of the fir file, up to 24 characters.
                var name = Path.GetFileNameWithoutExtension(firCurveFile.FileName);
                // GetFileNameWithoutExtension returns null for a null path; returning here leaves
                // the name control and CurveValues unchanged.
                if(name == null)
                {
                    return;
                }

                var maxValue = 24;
                // Example: a 30-character name keeps its first 24 characters and Parameter becomes
                // 24; shorter names are kept whole with their own length.
                var nameOrDefault = name.Length > maxValue ? name.Substring(0,maxValue) : name;
                firCurveFile.Controls.Name.Text = nameOrDefault;
                firCurveFile.Controls.Name.Parameter = nameOrDefault.Length;
                firCurveFile.Controls.Name.Changed = true;

                firCurveFile.CurveValues = curve.ToArray();
            }
            catch(UnauthorizedAccessException e)
			{
			    // Each catch logs the file name and full exception text, then rethrows with a bare
			    // throw so the caller keeps the original stack trace; the file-specific handlers
			    // come before IOException because those exceptions derive from it.
			    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
                        Title = $"An unauthorised access exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]",
						Details = e.ToString(),
					});
				throw;
			}
			catch(PathTooLongException e)
			{
			    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
                        Title = $"A path too long exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]",
						Details = e.ToString(),
					});
				throw;
			}
			catch(DirectoryNotFoundException e)
			{
			    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
                        Title = $"A directory not found exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]",
						Details = e.ToString(),
					});
				throw;
			}
			catch(FileNotFoundException e)
			{
			    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
			            Title = $"A file not found exception was thrown while trying to calculate the curve of the fir file. Fir file: [ {firCurveFile.FileName} ]",
			            Details = e.ToString(),
			        });
				throw;
			}
			catch(IOException e)
			{
			    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
			            Title = $"An IO exception was thrown while trying to calculate the curve of the fir file. Fir file: [ {firCurveFile.FileName} ]",
			            Details = e.ToString(),
			        });
				throw;
			}
			catch(Exception e)
			{
			    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
                        Title = $"An exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]",
						Details = e.ToString(),
					});
				throw;
			}
        }

        /// <summary>
        /// Requires exactly 1000 taps before running CalculateCurve with a 1000-tap limit; if the
        /// sample-rate string contains "48", up-conversion would double 1000 to 2000 and throw.
        /// </summary>
        public void CalculateMartinAudioCurve(ref FirCurveFile firCurveFile)
        {
            if(firCurveFile.TapValues.Length != 1000)
            {
	            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
			        {
			            Title = $"There weren't 1000 taps in the file. Tap count: [{firCurveFile.TapValues.Length}]",
			        });
                throw new ArgumentOutOfRangeException(TechnicalMessages.IncorrectNumberOfTaps);
            }

            CalculateCurve(ref firCurveFile, maxNumTaps: 1000);
        }

        /// <summary>
        /// MEF builds the part through this constructor, supplying the event aggregator.
        /// </summary>
        [ImportingConstructor]
        public FirParserProvider(IEventAggregator eva)
        {
	        _eva = eva;
        }
    }
}
