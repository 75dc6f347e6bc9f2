/*
 * Turns the doubles of a FirCurveFile into the byte blob, tap count, latency and name fields of
 * its FirControls. CalculateCurve narrows each tap to float, doubles the taps when
 * SampleRateString contains "48", packs the floats four bytes each into Data.BlobTaps and stores
 * the file name, cut to 24 characters, in Name. All writes go to the caller's value through the
 * ref parameter, so anything written before a failure stays there. Errors are logged through the
 * event aggregator and rethrown. CalculateLorreRoCurve adds a demand for exactly 1000 taps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using Prism.Events;
using Daltetia.Diagnostics;
using LogInformation = Daltetia.Diagnostics.LogInformation;
using Daltetia.Host.Infrastructure.Exceptions;
using Daltetia.Host.Infrastructure.Properties;
using FirUpSamplingUsingFreqDomainZeroStuffing = Daltetia.Math.FirUpSamplingUsingFreqDomainZeroStuffing;

namespace Daltetia.Host.Infrastructure.FirCurves;
/// <summary>
///     Responsible for preparing the Firfile data internally to prepare for communication towards
///     a ProTelemetry device.
/// </summary>
[Export(typeof(IFirCurveFileParserProvider))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class FirParserProvider : IFirCurveFileParserProvider
{
    private readonly IEventAggregator _eva;
    [ImportingConstructor]
    public FirParserProvider(IEventAggregator eva)
    {
        _eva = eva;
    }
    /// <summary>
    /// maxNumTaps caps the tap count after upsampling and is also passed to the upsampler. tapCount
    /// counts only values that survive float parsing; values that fail are logged and skipped.
    /// </summary>
    public void CalculateCurve(ref FirCurveFile firCurveFile, int maxNumTaps = 768)
    {
        try
        {
            int tapCount = 0;
            List<float> floatArray = new List<float>();
            foreach (double d in firCurveFile.TapValues)
            {
                if (float.TryParse(d.ToString(CultureInfo.InvariantCulture), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out float val))
                {
                    floatArray.Add(val);
                    ++tapCount;
                }
                else
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = $"Unable to convert the tap value to a float value. Tap value: [{d}]"
                    });
                }
            }

            if (firCurveFile.Controls == null)
            {
                firCurveFile.Controls = new FirControls
                {
                    Data = new FirControlsData(),
                    Latencies = new FirControlsData(),
                    Name = new FirControlsData()
                };
            }
            
            int sourceSampleRate = 96000;
            int targetSampleRate = 48000;
            int devSampleRate = 96000;
            // SampleRateString must not be null here, or the exception is logged by the last catch
            // and rethrown. With the rates set above, upsample is true whenever SampleRateString
            // contains "48", for example "48000" but not "96000".
            bool upsample = sourceSampleRate == devSampleRate && firCurveFile.SampleRateString.Contains("48");
            bool downsample = sourceSampleRate == targetSampleRate && firCurveFile.SampleRateString.Contains("96");
            if (upsample)
            {
                tapCount *= 2;
                // The check uses the doubled count: 384 source taps give 768 and pass the default
                // limit, 385 give 770 and throw; the general catch logs that exception and
                // rethrows it.
                if (tapCount > maxNumTaps)
                {
                    throw new ArgumentOutOfRangeException(TechnicalMessages.TooManyTapsFound);
                }
                
                FirUpSamplingUsingFreqDomainZeroStuffing upSample = new FirUpSamplingUsingFreqDomainZeroStuffing();
                // The upsampled values replace TapValues, and floatArray is rebuilt from them so
                // the byte packing below writes the new taps.
                firCurveFile.TapValues = upSample.Parse(firCurveFile.TapValues, 2, (uint)maxNumTaps).ToArray();
                floatArray = firCurveFile.TapValues.Select(i=>(float)i).ToList();

                // Latency is doubled along with the rate, then the amount reported by AddedLatency
                // is added; a latency of 10 becomes 20 plus that amount.
                firCurveFile.Controls.Latencies.Parameter *= 2;
                firCurveFile.Controls.Latencies.Parameter +=
                    upSample.AddedLatency(firCurveFile.TapValues, 2, (uint)maxNumTaps);
                firCurveFile.Controls.Latencies.Changed = true;
            }
            else if (downsample)
            {
                tapCount /= 2;
                System.Diagnostics.Debug.Assert(false, TechnicalMessages.DownSamplingNotSupported);
            }

            firCurveFile.Controls.Data.GarsanixMax = tapCount;
            firCurveFile.Controls.Data.Parameter = tapCount;
            byte[] byteArray = new byte[floatArray.Count * 4];

            // The loop writes tapCount floats, so tapCount must not exceed floatArray.Count.
            for (int i = 0; i < tapCount; i++)
            {
                byte[] floatBytes = BitConverter.GetBytes(floatArray[i]);
                // BitConverter gives the host's byte order; reversing it on a little-endian host
                // stores each float big-endian, so 1.0f becomes 3F 80 00 00 instead of 00 00 80
                // 3F.
                Array.Reverse(floatBytes);
                for (int j = 0; j < 4; j++)
                {
                    byteArray[i * 4 + j] = floatBytes[j];
                }
            }

            firCurveFile.Controls.Data.BlobTaps = byteArray;
            // Parameter ends as the blob size in bytes, four per tap: 768 taps give 3072.
            firCurveFile.Controls.Data.Parameter = byteArray.Length;
            firCurveFile.Controls.Data.Changed = true;
            string? curveName = Path.GetFileNameWithoutExtension(firCurveFile.FileName);
            // GetFileNameWithoutExtension returns null only for a null FileName; then Name and
            // CurveValues are left as they were.
            if (curveName is not null)
            {
                int maxLength = 24;
                // Make sure the length of the name doesn't exceed the maximumlength
                string truncatedCurveName = curveName.Length > maxLength ? curveName.Substring(0, maxLength) : curveName;
        
                // A 30-character file name stores its first 24 characters, and Name.Parameter
                // records 24.
                firCurveFile.Controls.Name.Text = truncatedCurveName;
                firCurveFile.Controls.Name.Parameter = truncatedCurveName.Length;
                firCurveFile.Controls.Name.Changed = true;
                firCurveFile.CurveValues = floatArray.ToArray();
            }
        }
        catch (UnauthorizedAccessException uaex)
        {
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"An unauthorised access exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]", Details = uaex.ToString()
            });
            // A bare throw rethrows with the original stack trace after logging, so callers still
            // see the failure.
            throw;
        }
        catch (PathTooLongException pex)
        {
            // PathTooLongException, DirectoryNotFoundException and FileNotFoundException derive
            // from IOException, so these catches must stay ahead of the IOException one or the
            // code does not compile.
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"A path too long exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]", Details = pex.ToString()
            });
            throw;
        }
        catch (DirectoryNotFoundException dnfex)
        {
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"A directory not found exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]", Details = dnfex.ToString()
            });
            throw;
        }
        catch (FileNotFoundException fnfex)
        {
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"A file not found exception was thrown while trying to calculate the curve of the fir file. Fir file: [ {firCurveFile.FileName} ]", Details = fnfex.ToString()
            });
            throw;
        }
        catch (IOException iex)
        {
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"An IO exception was thrown while trying to calculate the curve of the fir file. Fir file: [ {firCurveFile.FileName} ]", Details = iex.ToString()
            });
            throw;
        }
        catch (Exception e)
        {
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"An exception was thrown while trying to calculate the curve of the fir file. Fir file: [{firCurveFile.FileName}]", Details = e.ToString()
            });
            throw;
        }

    }

    public void CalculateLorreRoCurve(ref FirCurveFile firCurveFile)
    {
        
        // The count is checked before the try in CalculateCurve, so this failure is logged once
        // here and thrown straight to the caller.
        if (firCurveFile.TapValues.Length != 1000)
        {
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = $"There weren't 1000 taps in the file. Tap count: [{firCurveFile.TapValues.Length}]"
            });
            throw new ArgumentOutOfRangeException(TechnicalMessages.IncorrectNumberOfTaps);
        }

        // With maxNumTaps at 1000, a file whose SampleRateString contains "48" doubles to 2000
        // taps and throws, so only curves that are not upsampled pass.
        CalculateCurve(ref firCurveFile, 1000);
    }
}
