/*
 * Collects WPF binding errors into an XML-serializable log and merges repeats of the same error
 * into one item. A parsed BindingIssue becomes a BindingIssueLogItem the first time it is seen.
 * Each later match only raises that item's count and records the gap since its LastOccurredOn. The
 * timestamps and the raw gap list are XmlIgnore, so of the gap data only the averaged text reaches
 * the XML.
 */
using Daltetia.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Daltetia.Host.Providers {

    internal sealed class BindingIssue {

        public DateTime TimeStamp { get; set; }
        public string ViewModel { get; set; }
        public string Path { get; set; }
        public string TargetElement { get; set; }
        public string TargetProperty { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Count is not set here, so a new item starts at 0 and counts only later repeats; Source
        /// and Index are not carried over.
        /// </summary>
        public BindingIssueLogItem ToLogItem() => new BindingIssueLogItem { Path = Path, TargetElement = TargetElement, TargetProperty = TargetProperty, ViewModel = ViewModel, LastOccurredOn = TimeStamp };

    }
    [Serializable]
    public sealed class BindingIssueLogItem {
        public BindingIssueLogItem() {
            DurationBetweenOccurrences = new List<long>();

        }
        [XmlAttribute("idx")]
        public int Index { get; set; }
        [XmlAttribute("vm")]
        public string ViewModel { get; set; }
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("targetElem")]
        public string TargetElement { get; set; }

        [XmlAttribute("targetProp")]
        public string TargetProperty { get; set; }

        [XmlAttribute("occurred")]
        public int Count { get; set; }

        [XmlIgnore]
        public DateTime LastOccurredOn { get; set; }

        [XmlAttribute("avg")]
        public string AverageTimeSpanBetweenOccurrences { get; set; }

        /// <summary>
        /// Gaps in ticks, appended by BindingIssuesLog.Add; the property is get-only and created in
        /// the constructor, so it is never null.
        /// </summary>
        [XmlIgnore]
        public List<long> DurationBetweenOccurrences { get; }

    }
    [Serializable]
    public sealed class BindingIssuesLog {

        [XmlAttribute("errorCount")]
        public int Count { get; set; }

        [XmlElement("item")]
        public List<BindingIssueLogItem> Items { get; set; }

        /// <summary>
        /// Items match only when TargetElement, TargetProperty, ViewModel and Path are all equal,
        /// compared as ordinal strings; TimeStamp and Source play no part in the match.
        /// </summary>
        internal void Add(BindingIssue issue) {
            var existing = Items
                .FirstOrDefault(i => i.TargetElement == issue.TargetElement
                    && i.TargetProperty == issue.TargetProperty
                    && i.ViewModel == issue.ViewModel
                    && i.Path == issue.Path);
            if (existing == null) {
                Items.Add(issue.ToLogItem());
            } else {
                existing.Count++;

                existing.DurationBetweenOccurrences.Add(issue.TimeStamp.Subtract(existing.LastOccurredOn).Ticks);
            }

        }
        public BindingIssuesLog() {
            Items = new List<BindingIssueLogItem>();
        }
    }
}
