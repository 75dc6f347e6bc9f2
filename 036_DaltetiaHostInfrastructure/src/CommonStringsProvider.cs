/*
 * Looks up end-user text from the EndUserMessages resources in the current UI culture and never
 * throws to the caller. A missing or empty entry and any lookup exception are both reported
 * through the event aggregator, and the caller gets a formatted placeholder that carries the key.
 * The filter helpers build derived keys and reuse the same lookup.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.Host.Infrastructure {
    [Export(typeof(CommonStringsProvider))]
    public sealed class CommonStringsProvider {
        private readonly IEventAggregator _eva;

        [ImportingConstructor]
        public CommonStringsProvider(IEventAggregator eva) {
            _eva = eva;
        }

        public string GetString(string key) {
            try {
                var retval = Properties.EndUserMessages.ResourceManager.GetString(key,Thread.CurrentThread.CurrentUICulture);
                // A null and an empty resource are treated alike: a warning event is published and
                // the placeholder is returned instead of an empty string.
                if(string.IsNullOrEmpty(retval)) {
                    _eva.GetEvent<InsertWarningEvent>().Publish(new LogInformation() {
                        Title = Properties.TechnicalMessages.String1,
                        Details = string.Format(Properties.TechnicalMessages.MissingResourceAdditionalInfo, key, typeof(Properties.EndUserMessages).FullName)
                    });
                    return string.Format(Properties.TechnicalMessages.DefaultMissingResourceFormat, key);
                }
                return retval;
            }
            catch(Exception e) {
                // A failure publishes two events, the exception itself and an info entry naming
                // the key and resource type, then returns the same placeholder as the missing
                // case.
                _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo() { Exception = e, Title= Properties.TechnicalMessages.String2 });
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation() {
                    Details = string.Format(Properties.TechnicalMessages.MissingResourceAdditionalInfo, key, typeof(Properties.EndUserMessages).FullName), Title = Properties.TechnicalMessages.String3
                });
                return string.Format(Properties.TechnicalMessages.DefaultMissingResourceFormat, key);
            }
        }

        /// <summary>
        /// For key "Gain" this looks up "Gain_FilterShortName"; FetchFilterFullName below looks up
        /// "Gain_FilterLongName".
        /// </summary>
        public string FetchFilterCaption(string key) => GetString($"{key}_FilterShortName");
        
        public string FetchFilterFullName(string key) => GetString($"{key}_FilterLongName");
    }
}
