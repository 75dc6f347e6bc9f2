using Daltetia.Data;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Which parts of a saved device state take part in applying and validating a session, and the
    /// entity categories those choices refer to.
    /// </summary>
    public class SessionValidationOptions
    {
        private const int DanteInputTypeValue = 1;
        private const int FirstDanteRouteSelectValue = 3;

        private static readonly EntityTypeCategory GroupEntities = new EntityTypeCategory(new[] { typeof(ControllerData) });
        private static readonly EntityTypeCategory PresetEntities = new EntityTypeCategory(new[] { typeof(ProgData), typeof(ProgName), typeof(ProgFlags) });
        private static readonly EntityTypeCategory SnapshotEntities = new EntityTypeCategory(new[] { typeof(SnapData), typeof(SnapName), typeof(SnapLock) });
        private static readonly EntityTypeCategory NetworkConfigEntities = new EntityTypeCategory(new[] { typeof(IpMode), typeof(StaticIp), typeof(SubnetCidr) });
        private static readonly EntityTypeCategory DanteEntities = new EntityTypeCategory(new[] { typeof(RouteDanteSource), typeof(RouteDanteTrim), typeof(AllowDanteOuts) });

        public bool IncludeNetworkConfig { get; set; }
        public bool IncludePresets { get; set; }
        public bool IncludeSnapshots { get; set; }

        /// <summary>
        /// Group membership is never taken from the device state; the other categories follow the
        /// options.
        /// </summary>
        public bool ShouldValidateEntity(EntityBase entity)
        {
            return !IsGroupEntity(entity)
                && (IncludePresets || !IsPresetEntity(entity))
                && (IncludeSnapshots || !IsSnapshotEntity(entity))
                && (IncludeNetworkConfig || !IsNetworkConfigEntity(entity));
        }

        public bool IsValidationRequired(EntityBase entity) => ShouldValidateEntity(entity);

        public static bool IsGroupEntity(EntityBase entity) => GroupEntities.Contains(entity);
        public static bool IsPresetEntity(EntityBase entity) => PresetEntities.Contains(entity);
        public static bool IsSnapshotEntity(EntityBase entity) => SnapshotEntities.Contains(entity);
        public static bool IsNetworkConfigEntity(EntityBase entity) => NetworkConfigEntities.Contains(entity);
        public static bool IsDanteEntity(EntityBase entity) => DanteEntities.Contains(entity);

        /// <summary>
        /// A route input type set to Dante, or a route select choosing a Dante source (3 and up),
        /// only works on a device with Dante.
        /// </summary>
        public static bool HasDanteDependentValue(EntityBase entity)
        {
            switch (entity)
            {
                case RouteInputTypeSelect inputType:
                    return inputType.Value == DanteInputTypeValue;
                case RouteSelect routeSelect:
                    return routeSelect.Value >= FirstDanteRouteSelectValue;
                default:
                    return false;
            }
        }
    }
}
