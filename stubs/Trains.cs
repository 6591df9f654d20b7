// Plain stand-in for the game's types: station modules, station groups, trains and track data.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Base.Prototypes.Trains;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Trains;
using Mafi.Core.Trains.Animations;
using Mafi.Curves;

namespace Mafi.Base.Prototypes.Trains {
    /// <summary>A station module type: the product kind it holds, its capacity and track.</summary>
    public sealed class TrainStationModuleProto : Proto {
        public TrainStationModuleProto(ID id, string name, ProductKind kind, Quantity capacity,
            TrainTrackTrajectoryData trackData, Gfx graphics) : base(id, name) {
            Kind = kind;
            Capacity = capacity;
            TrackData = trackData;
            Graphics = graphics;
        }
        public ProductKind Kind { get; }
        public Quantity Capacity { get; }
        public TrainTrackTrajectoryData TrackData { get; }
        public Gfx Graphics { get; }
        public TrainStationModuleProto? NextTier { get; private set; }

        public bool IsProductSupported(ProductProto product) => product.Kind == Kind;

        public void SetNextTier(TrainStationModuleProto next) => NextTier = next;

        /// <summary>Keeps the icon and toolbar entries; the rest only matters to a renderer.</summary>
        public sealed class Gfx {
            public Gfx(string[] trackPrefabs, Option<string> signObject, float signHeight, string signInMaterialPath,
                string signOutMaterialPath, ImmutableArray<ToolbarEntryData> categories,
                ImmutableArray<ParticlesParams> particlesLoading, ImmutableArray<ParticlesParams> particlesUnloading,
                TrainTrackTiesGfx ties, string prefabPath, Option<string> iconPath, bool hideInToolbar,
                bool useSemiInstancedRendering, bool animateLoadUnload, bool animateConnectBeforeLoad,
                bool animateConnectBeforeUnload, string animationProtoSwap,
                ImmutableArray<string> instancedRenderingExcludedObjects) {
                Categories = categories;
                IconPath = iconPath;
            }
            public ImmutableArray<ToolbarEntryData> Categories { get; }
            public Option<string> IconPath { get; }
        }
    }

    public static class TrainTracksData {
        public static readonly string[] TRACK_RAIL_ONLY_PREFABS = { "Assets/Base/Trains/TrackRail.prefab" };
    }

    /// <summary>One station module: an assigned product, a stored quantity and a direction.</summary>
    public class TrainStationModule : Entity, ITrainStationBase {
        public TrainStationModule(TrainStationModuleProto prototype) { Prototype = prototype; }
        public TrainStationModuleProto Prototype { get; }
        public Option<ProductProto> StoredProduct { get; private set; }
        /// <summary>Set by the host as a wagon fills or empties the module.</summary>
        public Quantity StoredQuantity { get; set; }
        public Quantity Capacity => Prototype.Capacity;
        public bool IsEmpty => StoredQuantity.Value == 0;
        public bool IsForLoading { get; private set; }
        /// <summary>True while a wagon transfer is under way; set by the host.</summary>
        public bool ShouldConnectToWagon { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool CanReceive(ProductProto product, bool fromPort) =>
            StoredProduct.ValueOrNull == product && !IsForLoading && StoredQuantity < Capacity;

        public bool TryAssignProduct(ProductProto product) {
            if (StoredProduct.HasValue || !Prototype.IsProductSupported(product)) return false;
            StoredProduct = Option.Some(product);
            return true;
        }

        public void ClearAssignedProduct() => StoredProduct = Option<ProductProto>.None;

        public void SetLoadingUnloading(bool isForLoading, bool notify) => IsForLoading = isForLoading;

        /// <summary>
        /// The body is empty in this stub, unlike the game's module, whose per-tick update drives
        /// its own transfer work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SimUpdate() { }
    }
}

namespace Mafi.Core.Trains {
    public interface ITrainStationBase : IEntity { }

    public interface ITrainStationRootWithRules : ITrainStationBase {
        Dictionary<ProductProto, TrainStationArrivalRule> ArrivalRules { get; }
    }

    /// <summary>What a station does with a product when a train arrives.</summary>
    public sealed class TrainStationArrivalRule {
        public TrainStationArrivalRule(ProductProto product, bool isForLoading) {
            Product = product;
            IsForLoading = isForLoading;
        }
        public ProductProto Product { get; }
        public bool IsForLoading { get; }
    }

    public sealed class TrainStationRoot : Entity, ITrainStationRootWithRules {
        public Dictionary<ProductProto, TrainStationArrivalRule> ArrivalRules { get; } =
            new Dictionary<ProductProto, TrainStationArrivalRule>();
    }

    public sealed class TrainStationEntity {
        public TrainStationEntity(ITrainStationBase station) { Station = station; }
        public ITrainStationBase Station { get; }
    }

    /// <summary>A station root with its modules.</summary>
    public sealed class TrainStationGroup {
        private readonly TrainStationModule[] m_modules;

        public TrainStationGroup(ITrainStationBase stationRootEntity, params TrainStationModule[] modules) {
            StationRootEntity = stationRootEntity;
            m_modules = modules;
            StationEntities = modules.Prepend(stationRootEntity).Select(s => new TrainStationEntity(s)).ToArray();
        }
        public ITrainStationBase StationRootEntity { get; }
        public IReadOnlyList<TrainStationEntity> StationEntities { get; }

        /// <summary>Stored quantity and capacity of the modules assigned the rule's product.</summary>
        public (Quantity current, Quantity capacity) ComputeStorageTotals(TrainStationArrivalRule rule, bool sameDirectionOnly) {
            Quantity current = default, capacity = default;
            foreach (var module in m_modules) {
                if (module.StoredProduct.ValueOrNull != rule.Product) continue;
                if (sameDirectionOnly && module.IsForLoading != rule.IsForLoading) continue;
                current += module.StoredQuantity;
                capacity += module.Capacity;
            }
            return (current, capacity);
        }

        /// <summary>The product a loading module asks the train for.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Option<ProductProto> GetProductProto(ITrainStationBase station) =>
            station is TrainStationModule module && module.IsForLoading ? module.StoredProduct : Option<ProductProto>.None;
    }

    public sealed class TrainStationManager {
        public Dictionary<ITrainStationBase, TrainStationGroup> TrainStationEntities { get; } =
            new Dictionary<ITrainStationBase, TrainStationGroup>();

        public void Add(TrainStationGroup group) {
            foreach (var entity in group.StationEntities) TrainStationEntities[entity.Station] = group;
        }
    }

    public sealed class TrainsManager {
        public TrainsManager(TrainStationManager trainStationManager) { TrainStationManager = trainStationManager; }
        public TrainStationManager TrainStationManager { get; }
    }

    public class Train {
        /// <summary>How long a train stands without a transfer before it may leave.</summary>
        public static readonly Duration MIN_INACTIVE_DURATION = new Duration(60);
        private readonly TrainsManager m_trainsManager;

        public Train(TrainsManager trainsManager) { m_trainsManager = trainsManager; }
        public Option<ITrainStationBase> CurrentStation { get; set; }
        /// <summary>Advanced by the host while the train stands without a transfer.</summary>
        public Duration StationInactiveDuration { [MethodImpl(MethodImplOptions.NoInlining)] get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DepartConditionsMet() => StationInactiveDuration >= MIN_INACTIVE_DURATION;
    }

    /// <summary>A track piece along a curve, shifted by an offset.</summary>
    public sealed class TrainTrackTrajectoryData {
        private TrainTrackTrajectoryData(CubicBezierCurve2f curve, RelTile2f offset) {
            Curve = curve;
            Offset = offset;
        }
        public CubicBezierCurve2f Curve { get; }
        public RelTile2f Offset { get; }

        /// <summary>
        /// This stub checks only the number of control points and always gives a null layout, while
        /// the game's version builds the track's layout from these arguments.
        /// </summary>
        public static bool TryCreateFromCurve(int id, CubicBezierCurve2f curve, bool isComputationSync,
            Option<EntityLayoutParser> layoutParser, out TrainTrackTrajectoryData data, out object? layout,
            out string failureMessage, ThicknessTilesF startThickness, ThicknessTilesF endThickness,
            TrainTrackGradeFactor startGrade, TrainTrackGradeFactor endGrade, object? startConnection,
            object? endConnection, RelTile2f offset, RelTile2f endOffset, object? ties, bool isPreview,
            RelTile1f height, bool flipped, bool mirrored) {
            layout = null;
            if (curve.ControlPoints.Length < 2) {
                data = null!;
                failureMessage = "A track curve needs at least two control points.";
                return false;
            }
            data = new TrainTrackTrajectoryData(curve, offset);
            failureMessage = "";
            return true;
        }
    }

    public struct TrainTrackGradeFactor { }

    public struct TrainTrackTiesGfx { }
}

namespace Mafi.Core.Trains.Animations {
    public struct ParticlesParams { }
}
