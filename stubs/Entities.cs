// Stand-in for the Unity.Entities package: components are stored per entity and queried for real,
// systems run one after another on the main thread; no jobs, chunks or source generation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections;

namespace Unity.Entities
{
    public interface IComponentData { }
    public interface IBufferElementData { }

    /// <summary>Marks a prefab: queries skip it and Instantiate drops it from the copy.</summary>
    public struct Prefab : IComponentData { }

    /// <summary>
    /// Unlike Unity's Entity, this has no Version. Indices are never reused, because CreateEntity
    /// only counts up.
    /// </summary>
    public record struct Entity(int Index);

    public struct ComponentType
    {
        public Type Type;

        public static ComponentType ReadOnly<T>() => typeof(T);
        /// <summary>
        /// ReadOnly keeps no access mode here, unlike Unity's ComponentType, so read-only and
        /// read-write requests are the same.
        /// </summary>
        public static implicit operator ComponentType(Type type) => new ComponentType { Type = type };
    }

    public struct EntityArchetype { internal ComponentType[] Types; }

    /// <summary>Reads and writes the stored (boxed) component in place.</summary>
    public readonly struct RefRW<T> where T : struct
    {
        readonly object box;

        internal RefRW(object box) => this.box = box;

        /// <summary>
        /// The ref points at the stored box. A RefRW taken before a SetComponentData or
        /// AddComponentData on that component keeps the old box and misses the new value. Unity's
        /// RefRW points into chunk memory and sees such a set.
        /// </summary>
        public ref T ValueRW => ref Unsafe.Unbox<T>(box);
        public ref readonly T ValueRO => ref Unsafe.Unbox<T>(box);
    }

    public readonly struct RefRO<T> where T : struct
    {
        readonly object box;

        internal RefRO(object box) => this.box = box;

        public ref readonly T ValueRO => ref Unsafe.Unbox<T>(box);
    }

    public struct DynamicBuffer<T>
    {
        readonly List<T> items;

        internal DynamicBuffer(List<T> items) => this.items = items;

        public int Length => items.Count;
        public T this[int index] => items[index];
        public void Add(T element) => items.Add(element);
    }

    public struct TimeData { public double ElapsedTime; public float DeltaTime; }
    public struct WorldUnmanaged { public TimeData Time; }
    public struct SystemState { public WorldUnmanaged WorldUnmanaged; }

    public class EntityManager
    {
        readonly Dictionary<Entity, Dictionary<Type, object>> entities = new();
        int lastIndex;

        public Entity CreateEntity(params ComponentType[] types)
        {
            var entity = new Entity(++lastIndex);
            entities[entity] = types.ToDictionary(t => t.Type, t => Activator.CreateInstance(t.Type));
            return entity;
        }

        public Entity CreateEntity(EntityArchetype archetype) => CreateEntity(archetype.Types);
        public EntityArchetype CreateArchetype(params ComponentType[] types) => new EntityArchetype { Types = types };
        public Entity CreateSingleton<T>() => CreateEntity(typeof(T));
        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new EntityQuery(this, types);

        /// <summary>Copies every component but the Prefab tag; a component object is copied too.</summary>
        public Entity Instantiate(Entity prefab)
        {
            var entity = CreateEntity();
            foreach (var (type, value) in entities[prefab].Where(c => c.Key != typeof(Prefab)))
                entities[entity][type] = value is UnityEngine.Object o ? o.Clone() : RuntimeHelpers.GetObjectValue(value);
            return entity;
        }

        public bool Exists(Entity entity) => entities.ContainsKey(entity);
        public bool HasComponent<T>(Entity entity) => entities[entity].ContainsKey(typeof(T));
        public T GetComponentData<T>(Entity entity) => (T)Box(entity, typeof(T));
        public T GetComponentObject<T>(Entity entity) => (T)Box(entity, typeof(T));
        public void AddComponentObject(Entity entity, object component) => entities[entity][component.GetType()] = component;
        public void AddComponentData<T>(Entity entity, T value) => entities[entity][typeof(T)] = value;
        public void AddComponent<T>(Entity entity) => entities[entity].TryAdd(typeof(T), default(T));

        public void SetComponentData<T>(Entity entity, T value)
        {
            if (!HasComponent<T>(entity))
                throw new ArgumentException($"{entity} has no {typeof(T).Name} to set");
            entities[entity][typeof(T)] = value;
        }

        public DynamicBuffer<T> AddBuffer<T>(Entity entity)
        {
            var items = new List<T>();
            entities[entity][typeof(T)] = items;
            return new DynamicBuffer<T>(items);
        }

        public void RemoveComponent<T>(EntityQuery query)
        {
            foreach (var entity in query.Matches())
                entities[entity].Remove(typeof(T));
        }

        public void DestroyEntity(Entity entity) => entities.Remove(entity);

        public void DestroyEntity(EntityQuery query)
        {
            foreach (var entity in query.Matches())
                DestroyEntity(entity);
        }

        internal object Box(Entity entity, Type type) => entities[entity][type];

        internal List<Entity> Matching(params Type[] all) => Matching(all, Type.EmptyTypes);

        internal List<Entity> Matching(IEnumerable<Type> all, IEnumerable<Type> none) => entities
            .Where(e => !e.Value.ContainsKey(typeof(Prefab)) && all.All(e.Value.ContainsKey) && !none.Any(e.Value.ContainsKey))
            .Select(e => e.Key).ToList();
    }

    public class EntityQuery
    {
        readonly EntityManager entityManager;
        readonly Type[] types;

        internal EntityQuery(EntityManager entityManager, ComponentType[] types)
        {
            this.entityManager = entityManager;
            this.types = types.Select(t => t.Type).ToArray();
        }

        internal List<Entity> Matches() => entityManager.Matching(types);
        public int CalculateEntityCount() => Matches().Count;
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Matches().ToArray(), allocator);
    }

    /// <summary>Records changes and makes them on Playback; entities it creates get real ones then.</summary>
    public class EntityCommandBuffer : IDisposable
    {
        readonly List<Action<EntityManager>> commands = new();
        readonly Dictionary<Entity, Entity> created = new();

        public EntityCommandBuffer(Allocator allocator) { }

        public Entity Instantiate(Entity prefab) => Defer(em => em.Instantiate(Real(prefab)));
        public Entity CreateEntity(EntityArchetype archetype) => Defer(em => em.CreateEntity(archetype));
        public void SetComponent<T>(Entity entity, T value) => commands.Add(em => em.SetComponentData(Real(entity), value));
        public void AddComponent<T>(Entity entity, T value) => commands.Add(em => em.AddComponentData(Real(entity), value));
        public void DestroyEntity(Entity entity) => commands.Add(em => em.DestroyEntity(Real(entity)));

        /// <summary>
        /// Playback can run more than once here, repeating every command. Unity's buffer, with its
        /// default single-playback policy, throws on a second call.
        /// </summary>
        public void Playback(EntityManager entityManager)
        {
            foreach (var command in commands)
                command(entityManager);
        }

        public void Dispose() { }

        Entity Defer(Func<EntityManager, Entity> create)
        {
            var placeholder = new Entity(-1 - created.Count);
            created[placeholder] = default;
            commands.Add(em => created[placeholder] = create(em));
            return placeholder;
        }

        Entity Real(Entity entity) => entity.Index < 0 ? created[entity] : entity;
    }

    public delegate void EntityRefAction<T>(Entity entity, ref T component);

    public class ForEachLambdaJobDescription
    {
        readonly EntityManager entityManager;
        Action run;

        internal ForEachLambdaJobDescription(EntityManager entityManager) => this.entityManager = entityManager;

        public ForEachLambdaJobDescription WithStructuralChanges() => this;

        /// <summary>
        /// Only the one-component, by-ref form is offered. WithStructuralChanges does nothing,
        /// since Run walks a list of matching entities taken before the first call.
        /// </summary>
        public ForEachLambdaJobDescription ForEach<T>(EntityRefAction<T> action) where T : struct
        {
            run = () =>
            {
                foreach (var entity in entityManager.Matching(typeof(T)))
                    action(entity, ref Unsafe.Unbox<T>(entityManager.Box(entity, typeof(T))));
            };
            return this;
        }

        public void Run() => run();
    }

    public abstract class SystemBase
    {
        internal static SystemBase Current;
        readonly List<Type> required = new();

        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;
        protected SystemState CheckedStateRef => new SystemState { WorldUnmanaged = new WorldUnmanaged { Time = World.Time } };
        protected ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(EntityManager);

        protected virtual void OnCreate() { }
        protected abstract void OnUpdate();
        protected virtual void OnDestroy() { }

        protected void RequireForUpdate<T>() => required.Add(typeof(T));

        protected EntityQuery GetEntityQuery(params ComponentType[] types) => new EntityQuery(EntityManager, types);

        internal void Create() => OnCreate();
        internal void Destroy() => OnDestroy();

        /// <summary>Runs OnUpdate once every required type has a matching entity.</summary>
        public void Update()
        {
            if (required.Any(t => EntityManager.Matching(t).Count == 0))
                return;
            // SystemAPI acts on whichever system set Current last, so its calls work only while a
            // system is updating. Unity resolves them at compile time inside each system.
            Current = this;
            OnUpdate();
        }
    }

    /// <summary>Holds the entities and the systems, steps time and updates the systems in order.</summary>
    public class World : IDisposable
    {
        readonly List<SystemBase> systems = new();

        public EntityManager EntityManager { get; } = new EntityManager();
        public TimeData Time { get; private set; }

        public SystemBase CreateSystemManaged(Type type)
        {
            var system = (SystemBase)Activator.CreateInstance(type);
            system.World = this;
            systems.Add(system);
            system.Create();
            return system;
        }

        public T CreateSystemManaged<T>() where T : SystemBase => (T)CreateSystemManaged(typeof(T));

        /// <summary>One frame: time moves on by deltaTime, then every system updates.</summary>
        public void Update(float deltaTime)
        {
            // Unlike Unity, where the engine sets UnityEngine.Time.time on its own, this also
            // writes it from the world clock, so code reading it sees ElapsedTime.
            Time = new TimeData { ElapsedTime = Time.ElapsedTime + deltaTime, DeltaTime = deltaTime };
            UnityEngine.Time.time = (float)Time.ElapsedTime;
            foreach (var system in systems)
                system.Update();
        }

        /// <summary>
        /// Only each system's OnDestroy runs and the systems are dropped. The entities and their
        /// components stay, whereas Unity's World.Dispose destroys them with the EntityManager.
        /// </summary>
        public void Dispose()
        {
            foreach (var system in systems)
                system.Destroy();
            systems.Clear();
        }
    }

    /// <summary>Query results: one component alone, else a flat tuple, with the entity last when asked.</summary>
    public class QueryEnumerable<T, TWithEntity> : IEnumerable<T>
    {
        readonly Func<Entity, T> item;
        readonly Func<T, Entity, TWithEntity> withEntity;
        readonly List<Type> all;
        readonly List<Type> none = new();

        internal QueryEnumerable(Func<Entity, T> item, Func<T, Entity, TWithEntity> withEntity, params Type[] types)
        {
            this.item = item;
            this.withEntity = withEntity;
            all = types.Select(t => t.IsGenericType ? t.GetGenericArguments()[0] : t).ToList();
        }

        public QueryEnumerable<T, TWithEntity> WithAll<TAll>()
        {
            all.Add(typeof(TAll));
            return this;
        }

        public QueryEnumerable<T, TWithEntity> WithNone<TNone>()
        {
            none.Add(typeof(TNone));
            return this;
        }

        public IEnumerable<TWithEntity> WithEntityAccess() => Matches().Select(e => withEntity(item(e), e));
        public IEnumerator<T> GetEnumerator() => Matches().Select(item).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        IEnumerable<Entity> Matches() => SystemBase.Current.EntityManager.Matching(all, none);
    }

    /// <summary>Acts on the world of the system that is updating.</summary>
    public static class SystemAPI
    {
        static EntityManager EntityManager => SystemBase.Current.EntityManager;

        public static TimeData Time => SystemBase.Current.World.Time;

        public static QueryEnumerable<T1, (T1, Entity)> Query<T1>() =>
            new(Item<T1>, (a, e) => (a, e), typeof(T1));

        public static QueryEnumerable<(T1, T2), (T1, T2, Entity)> Query<T1, T2>() =>
            new(e => (Item<T1>(e), Item<T2>(e)), (a, e) => (a.Item1, a.Item2, e), typeof(T1), typeof(T2));

        public static QueryEnumerable<(T1, T2, T3), (T1, T2, T3, Entity)> Query<T1, T2, T3>() =>
            new(e => (Item<T1>(e), Item<T2>(e), Item<T3>(e)), (a, e) => (a.Item1, a.Item2, a.Item3, e), typeof(T1), typeof(T2), typeof(T3));

        public static T GetSingleton<T>() => EntityManager.GetComponentData<T>(Single<T>());
        public static void SetSingleton<T>(T value) => EntityManager.SetComponentData(Single<T>(), value);
        public static DynamicBuffer<T> GetSingletonBuffer<T>() => new((List<T>)EntityManager.Box(Single<T>(), typeof(T)));
        public static RefRW<T> GetComponentRW<T>(Entity entity) where T : struct => new(EntityManager.Box(entity, typeof(T)));
        public static T GetAspect<T>(Entity entity) where T : struct => (T)Activator.CreateInstance(typeof(T), EntityManager, entity);

        static Entity Single<T>() => EntityManager.Matching(typeof(T)).Single();

        /// <summary>A copy of the component, or a RefRW/RefRO to the stored one.</summary>
        static T Item<T>(Entity entity)
        {
            var type = typeof(T);
            if (!type.IsGenericType)
                return (T)EntityManager.Box(entity, type);
            var box = EntityManager.Box(entity, type.GetGenericArguments()[0]);
            return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { box }, null);
        }
    }

    public enum WorldSystemFilterFlags { Default, BakingSystem }

    // Scheduling hints for the engine; here systems run in the order the host creates them.
    public class RequireMatchingQueriesForUpdateAttribute : Attribute { }
    public class UpdateAfterAttribute : Attribute { public UpdateAfterAttribute(Type systemType) { } }
    public class WorldSystemFilterAttribute : Attribute { public WorldSystemFilterAttribute(WorldSystemFilterFlags flags, WorldSystemFilterFlags childDefaultFlags) { } }
}
