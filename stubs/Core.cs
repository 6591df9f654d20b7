// Plain stand-in for the game's types: prototypes, products, entities and the mod registration.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Prototypes;

namespace Mafi.Core {
    /// <summary>Base of every prototype: an id and a name.</summary>
    public abstract class Proto {
        protected Proto(ID id, string name) { Id = id; Name = name; }
        public ID Id { get; }
        public string Name { get; }

        public readonly struct ID {
            public readonly string Value;
            public ID(string value) { Value = value; }
            public override string ToString() => Value;
        }
    }
}

namespace Mafi.Core.Prototypes {
    using Mafi.Core;

    /// <summary>All registered prototypes, in the order they were added.</summary>
    public sealed class ProtosDb {
        private readonly List<Proto> m_protos = new List<Proto>();

        public void Add(Proto proto) => m_protos.Add(proto);

        public T GetOrThrow<T>(Proto.ID id) where T : Proto =>
            m_protos.OfType<T>().FirstOrDefault(p => p.Id.Value == id.Value)
            ?? throw new InvalidOperationException($"No proto {id} of type {typeof(T).Name}.");

        public IEnumerable<T> All<T>() where T : Proto => m_protos.OfType<T>();
    }

    /// <summary>Where a proto shows in the toolbar.</summary>
    public readonly struct ToolbarEntryData {
        public readonly Proto.ID CategoryId;
        public readonly int Order;
        public ToolbarEntryData(Proto.ID categoryId, int order) { CategoryId = categoryId; Order = order; }
    }
}

namespace Mafi.Core.Products {
    using Mafi.Core;

    public enum ProductKind { Unit, Loose, Fluid }

    public sealed class ProductProto : Proto {
        public ProductProto(ID id, string name, ProductKind kind, string iconPath) : base(id, name) {
            Kind = kind;
            IconPath = iconPath;
        }
        public ProductKind Kind { get; }
        public string IconPath { get; }
    }
}

namespace Mafi.Core.Entities {
    public interface IEntity {
        int Id { get; }
    }

    /// <summary>Gives each entity the next free id.</summary>
    public abstract class Entity : IEntity {
        private static int s_lastId;
        public int Id { get; } = ++s_lastId;
    }
}

namespace Mafi.Core.Entities.Static.Layout {
    public sealed class EntityLayoutParser { }
}

namespace Mafi.Core.Mods {
    /// <summary>A mod as the game loads it.</summary>
    public interface IMod {
        ModManifest Manifest { get; }
        void RegisterPrototypes(ProtoRegistrator registrator);
    }

    public interface IModData {
        void RegisterData(ProtoRegistrator registrator);
    }

    public sealed class ModManifest {
        public ModManifest(string id) { Id = id; }
        public string Id { get; }
    }

    /// <summary>What a mod registers its prototypes through.</summary>
    public sealed class ProtoRegistrator {
        public ProtoRegistrator(ProtosDb prototypesDb, ImmutableArray<IMod> allMods) {
            PrototypesDb = prototypesDb;
            AllMods = allMods;
        }
        public ProtosDb PrototypesDb { get; }
        public ImmutableArray<IMod> AllMods { get; }
        public EntityLayoutParser LayoutParser { get; } = new EntityLayoutParser();

        public void RegisterData<T>() where T : IModData, new() => new T().RegisterData(this);

        public ImmutableArray<ToolbarEntryData> GetCategoryToArray(Proto.ID categoryId, bool flag, int order) =>
            ImmutableArray.Create(new ToolbarEntryData(categoryId, order));
    }
}

namespace Mafi.Base {
    using Mafi.Core;

    public static class Ids {
        public static class ToolbarCategories {
            public static readonly Proto.ID Trains_Structures = new Proto.ID("Trains_Structures");
        }
    }
}

namespace Mafi.Core.Input {
    public interface IEntitySelectorController { }
}

namespace Mafi.Core.Syncers {
    public sealed class SyncerPrototypesIconsRenderer { }
}
