/*
 * Looks up user-facing text in the EndUserMessages resources for the current UI culture; on a
 * missing entry or a lookup exception it reports through the event aggregator and returns a
 * placeholder built from the key instead.
 */
using System;
using System.ComponentModel.Composition;
using System.Resources;
using System.Threading;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.Host.Infrastructure
{
    [Export(typeof (CommonStringsProvider))]
    public sealed class CommonStringsProvider
    {
        private readonly IEventAggregator _eva;

        [ImportingConstructor]
        public CommonStringsProvider(IEventAggregator eva) => _eva = eva;

        public string GetString(string key)
        {
            try
            {
                var value =
                    Properties.EndUserMessages.ResourceManager.GetString(key, Thread.CurrentThread.CurrentUICulture);

                // A null or empty value is treated as missing: a warning naming the key and the
                // resource class is published before the placeholder is returned.
                if (string.IsNullOrEmpty(value))
                {
                    _eva
                      .GetEvent<InsertWarningEvent>()
                      .Publish(new LogInformation
                      {
                          Title = Properties.TechnicalMessages.String1,
                          Details = string.Format(Properties.TechnicalMessages.MissingResourceAdditionalInfo, key,
                              typeof (Properties.EndUserMessages).FullName)
                      });

                    return string.Format(Properties.TechnicalMessages.DefaultMissingResourceFormat, key);
                }

                return value;
            }
            catch (Exception e)
            {
                // A thrown lookup is logged twice, once as the exception and once as information
                // naming the key and resource class, and then gets the same placeholder as a
                // missing entry.
                _eva.GetEvent<InsertExceptionEvent>()
                    .Publish(new LogExceptionInfo
                    {
                        Exception = e,
                        Title = Properties.TechnicalMessages.String2
                    });

                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Details = string.Format(Properties.TechnicalMessages.MissingResourceAdditionalInfo, key,
                        typeof (Properties.EndUserMessages).FullName),
                    Title = Properties.TechnicalMessages.String3
                });

                return string.Format(Properties.TechnicalMessages.DefaultMissingResourceFormat, key);
            }
        }

        /// <summary>
        /// Filter texts use suffixed keys: key "Wav" looks up "Wav_FilterShortName" here and
        /// "Wav_FilterLongName" below.
        /// </summary>
        public string FetchFilterCaption(string key) => GetString(key + "_FilterShortName");
        public string FetchFilterFullName(string key) => GetString(key + "_FilterLongName");
    }
}
