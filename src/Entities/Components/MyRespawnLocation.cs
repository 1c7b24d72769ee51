/*
 * Defines the abstract respawn location, with its id, name, spawn matrix and camera matrix, plus a
 * factory that maps object builder types to location classes through
 * MyRespawnLocationTypeAttribute. To save, the factory creates the builder type that matches the
 * runtime class, and each subclass then writes its own fields through the protected Serialize
 * chain. To load, the factory creates the class for the builder's type id and runs the public
 * Deserialize chain.
 */
using System;
using Medieval.ObjectBuilders.Session;
using VRage.Factory;
using VRage.Game.Common;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRageMath;

namespace Medieval.Entities.Components
{
    /// <summary>
    /// Tags a respawn location class with the object builder type that it is created from and saved
    /// to.
    /// </summary>
    public class MyRespawnLocationTypeAttribute : MyFactoryTagAttribute
    {
        public MyRespawnLocationTypeAttribute(Type objectBuilderType, bool mainBuilder = true)
            : base(objectBuilderType, mainBuilder)
        {
        }
    }

    [MyFactorable(typeof(MyObjectFactory<MyRespawnLocationTypeAttribute, MyRespawnLocation>))]
    public abstract class MyRespawnLocation
    {
        public static readonly MyRespawnLocationFactory Factory = new MyRespawnLocationFactory();

        private bool m_corrupted;

        public ulong LocationId { get; protected set; }

        public ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong> Id => new ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>(LocationId);

        public string Name { get; set; }

        public MatrixD SpawnMatrix { get; set; } = MatrixD.Identity;

        public MatrixD CameraMatrix { get; set; } = MatrixD.Identity;

        public virtual bool IsValidForIdentity(long identityId) => true;

        public bool IsCorrupted() => m_corrupted;

        /// <summary>
        /// Subclass overrides of the protected Serialize call the base first, so the common fields
        /// are written before each subclass casts the builder and adds its own fields.
        /// </summary>
        public MyObjectBuilder_RespawnLocation Serialize()
        {
            var builder = Factory.CreateObjectBuilder(this);
            Serialize(builder);
            return builder;
        }

        protected virtual void Serialize(MyObjectBuilder_RespawnLocation builder)
        {
            builder.LocationId = LocationId;
            builder.Name = Name;
            builder.SpawnMatrix = SpawnMatrix;
            builder.CameraMatrix = CameraMatrix;
        }

        public virtual void Deserialize(MyObjectBuilder_RespawnLocation builder)
        {
            LocationId = builder.LocationId;
            Name = builder.Name;
            SpawnMatrix = builder.SpawnMatrix;
            CameraMatrix = builder.CameraMatrix;
            // A location loaded with an invalid spawn matrix is kept but flagged as corrupted,
            // which IsCorrupted reports.
            m_corrupted = !SpawnMatrix.IsValid();
        }
    }

    public class MyRespawnLocationFactory
    {
        private static MyObjectFactory<MyRespawnLocationTypeAttribute, MyRespawnLocation> Objects =>
            MyObjectFactory<MyRespawnLocationTypeAttribute, MyRespawnLocation>.Get();

        public MyRespawnLocation CreateAndDeserialize(MyObjectBuilder_RespawnLocation builder)
        {
            var location = Objects.CreateInstance(builder.TypeId, true);
            location.Deserialize(builder);
            return location;
        }

        public MyObjectBuilder_RespawnLocation CreateObjectBuilder(MyRespawnLocation location) =>
            Objects.CreateObjectBuilder<MyObjectBuilder_RespawnLocation>(location);

        public Type GetProducedType(MyObjectBuilderType objectBuilderType) => Objects.GetProducedType(objectBuilderType);

        /// <summary>
        /// A type name that cannot be parsed yields null instead of throwing.
        /// </summary>
        public Type GetProducedType(string objectBuilderType) =>
            MyObjectBuilderType.TryParse(objectBuilderType, out var type) ? GetProducedType(type) : null;
    }
}
