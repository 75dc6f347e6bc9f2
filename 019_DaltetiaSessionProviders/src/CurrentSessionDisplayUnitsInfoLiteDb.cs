/*
 * Defines the LiteDB document that stores the session's display settings. The provider reads the
 * first document of its collection and copies these values into, or out of, the in-memory settings
 * object.
 */
namespace Daltetia.Session.Providers
{
    using LiteDB;
    using System;

    [Serializable]
    public sealed class CurrentSessionDisplayUnitsInfoLiteDb
    {
        /// <summary>
        /// Document key that LiteDB uses to match this record when it is upserted.
        /// </summary>
        public ObjectId Id { get; set; }
        public DateTime LastAccessedOn { get; set; }
        public double AmbientTemprature { get; set; }
        public DelayDisplayUnits DelayDisplayUnits { get; set; }
        public BandwidthDisplayUnits BandwidthDisplayUnits { get; set; }
        public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum PrepareDriveModuleSortType { get; set; }
        public double UIScalePercent { get; set; }
        public double TuneViewCellSize { get; set; }
        public double TuneViewCellSplit { get; set; }
        public double TuneViewCellMargin { get; set; }
        public double TuneViewGridCellWidth { get; set; }
        public double TuneViewGridCellHeight { get; set; }
        public double TuneViewGridLineThickness { get; set; }
    }
}
