/*
 * Plain record with settable properties that LiteDB maps to and from a stored document of display
 * settings; CurrentSessionDisplayUnitsInfo reads it once in its constructor.
 */
using System;
using LiteDB;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.DataContracts;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class CurrentSessionDisplayUnitsInfoLiteDb
    {
        #region LiteDb

        /// <summary>
        /// Named Id, so LiteDB's convention maps it to the document's _id key.
        /// </summary>
        public ObjectId Id { get; set; }

        public DateTime LastAccessedOn { get; set; }

        public double AmbientTemprature { get; set; }
        public DelayDisplayUnits DelayDisplayUnits { get; set; }
        public BandwidthDisplayUnits BandwidthDisplayUnits { get; set; }

        public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum PrepareDriveModuleSortType { get; set; }

        /// <summary>
        /// These doubles read as 0 when never set. The display info constructor turns a 0 scale
        /// percent, cell split or cell margin into 1.0, but keeps the other values as stored.
        /// </summary>
        public double UIScalePercent { get; set; }

        public double TuneViewCellSize { get; set; }

        public double TuneViewCellSplit { get; set; }
        public double TuneViewCellMargin { get; set; }

        public double TuneViewGridCellWidth { get; set; }
        public double TuneViewGridCellHeight { get; set; }
        public double TuneViewGridLineThickness { get; set; }
        #endregion
    }
}
