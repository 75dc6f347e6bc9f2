/*
 * Bundles the outcome of one entity comparison into an immutable result whose flags and counts are
 * derived from its mismatch lists, and whose With method makes an adjusted copy instead of
 * changing the original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Comparison
{
    public sealed class EntityComparisonResult
    {
        public EntityComparisonResult(
            ComparisonStatus status,
            string statusMessage = null,
            IReadOnlyList<EntityValueMismatch> mismatches = null,
            IReadOnlyList<EntityValueMismatch> displayMismatches = null,
            int totalEntitiesCompared = 0,
            bool isDisconnected = false,
            DateTime? comparisonTime = null)
        {
            Status = status;
            StatusMessage = statusMessage;
            // A null list becomes empty, so IsMatch and the counts never meet null; a null display
            // list falls back to the full list, so by default both lists are the same.
            Mismatches = mismatches ?? Array.Empty<EntityValueMismatch>();
            DisplayMismatches = displayMismatches ?? Mismatches;
            TotalEntitiesCompared = totalEntitiesCompared;
            IsDisconnected = isDisconnected;
            ComparisonTime = comparisonTime ?? DateTime.UtcNow;
        }

        /// <summary>
        /// Judged on the full list, while MismatchCount uses the display list, so the two can
        /// disagree when a shorter display list is passed in.
        /// </summary>
        public bool IsMatch => !Mismatches.Any();

        public ComparisonStatus Status { get; }

        public string StatusMessage { get; }

        public IReadOnlyList<EntityValueMismatch> Mismatches { get; }

        public IReadOnlyList<EntityValueMismatch> DisplayMismatches { get; }

        public int TotalEntitiesCompared { get; }

        public int MismatchCount => DisplayMismatches?.Count ?? Mismatches?.Count ?? 0;

        public bool IsDisconnected { get; }

        public DateTime ComparisonTime { get; }

        /// <summary>
        /// Null arguments keep the current values, so With cannot clear StatusMessage; the lists,
        /// the total and ComparisonTime always carry over unchanged.
        /// </summary>
        public EntityComparisonResult With(ComparisonStatus? status = null, string statusMessage = null, bool? isDisconnected = null)
        {
            return new EntityComparisonResult(
                status ?? Status,
                statusMessage ?? StatusMessage,
                Mismatches,
                DisplayMismatches,
                TotalEntitiesCompared,
                isDisconnected ?? IsDisconnected,
                ComparisonTime);
        }
    }
}
