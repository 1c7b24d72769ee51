// Stand-in for the engine's VRage.Entity.Block: blocks of a grid (id, definition, position, orientation, model: its definition's until changed; its collision shape the boxes of its model or of its fractured model's pieces), block ids, and block classes found by [MyBlockType].
using System;
using System.Collections.Generic;
using Havok;
using VRage.Definitions.Block;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Common;
using VRage.Game.Models;
using VRage.ObjectBuilders.Block;
using VRage.Scene;
using VRageMath;

namespace VRage.Entity.Block
{
    public struct BlockId : IEquatable<BlockId>, IComparable<BlockId>
    {
        public static readonly BlockId Null = new BlockId(0);
        public static readonly IEqualityComparer<BlockId> Comparer = EqualityComparer<BlockId>.Default;
        public static readonly IEqualityComparer<BlockId> DefaultComparer = EqualityComparer<BlockId>.Default;

        public readonly uint Value;

        public BlockId(uint value) => Value = value;
        public BlockId(ulong value) => Value = (uint)value;

        public bool IsValid() => Value != 0;

        public static implicit operator BlockId(uint value) => new BlockId(value);
        public static explicit operator BlockId(ulong value) => new BlockId((uint)value);
        public static explicit operator BlockId(long value) => new BlockId((uint)value);
        public static implicit operator uint(BlockId id) => id.Value;
        public static bool operator ==(BlockId a, BlockId b) => a.Value == b.Value;
        public static bool operator !=(BlockId a, BlockId b) => a.Value != b.Value;

        public bool Equals(BlockId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is BlockId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(BlockId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString();
    }

    public class MyBlockTypeAttribute : MyFactoryTagAttribute
    {
        public MyBlockTypeAttribute(Type objectBuilderType, bool mainBuilder = true) : base(objectBuilderType, mainBuilder)
        {
        }
    }

    [MyBlockType(typeof(MyObjectBuilder_Block))]
    public class MyBlock
    {
        public static readonly SceneObjectTypeId SceneType = new SceneObjectTypeId(2);

        public static MyObjectFactory<MyBlockTypeAttribute, MyBlock> Factory => MyObjectFactory<MyBlockTypeAttribute, MyBlock>.Get();

        public BlockId Id { get; set; }
        public MyDefinitionId DefinitionId { get; set; }
        public Vector3I Position { get; set; }
        public MyBlockOrientation Orientation { get; set; } = MyBlockOrientation.Identity;
        private MyModel m_model;

        public MyModel Model { get => m_model ??= MyModels.GetModelOnlyData(Definition?.Model); set => m_model = value; }

        public struct ModelChangedArgs
        {
            public MyBlock Block;
            public string OldModel;
            public string NewModel;
        }

        public event Action<ModelChangedArgs> OnModelChanged;

        public void RaiseModelChanged(string oldModel, string newModel) => OnModelChanged?.Invoke(new ModelChangedArgs { Block = this, OldModel = oldModel, NewModel = newModel });

        public MyBlockDefinition Definition => MyDefinitionManager.Get<MyBlockDefinition>(DefinitionId);

        public static T Create<T>(MyDefinitionId definitionId, MyScene scene = null) where T : MyBlock, new()
            => new T { Id = new BlockId((uint)MyScene.AllocateId().Value), DefinitionId = definitionId };

        public static MyBlock Create(MyDefinitionId definitionId, MyScene scene = null) => Create<MyBlock>(definitionId, scene);

        public virtual MyObjectBuilder_Block Serialize()
        {
            var builder = Factory.CreateObjectBuilder<MyObjectBuilder_Block>(this) ?? new MyObjectBuilder_Block();
            builder.DefinitionId = DefinitionId;
            builder.SubtypeName = DefinitionId.SubtypeName;
            builder.Id = Id.Value;
            builder.Min = Position;
            builder.Orientation = Orientation;
            return builder;
        }

        public virtual void Deserialize(MyObjectBuilder_Block builder)
        {
            Id = (BlockId)builder.Id;
            MyScene.ReserveId((long)builder.Id);
            DefinitionId = builder.DefinitionId;
            Position = builder.Min;
            Orientation = builder.Orientation;
        }

        /// <summary>
        /// Here and in GetBlockGridCoords a block covers only its Position cell, whatever its size;
        /// in the engine a block larger than one cell covers every cell its definition's size
        /// spans.
        /// </summary>
        public void GetRange(out Vector3I min, out Vector3I max)
        {
            min = Position;
            max = Position;
        }

        public IEnumerable<Vector3I> GetBlockGridCoords()
        {
            yield return Position;
        }

        public Vector3I BlockToGridCoords(Vector3I blockLocal) => BlockLocalToGridCoords(Position, blockLocal, Orientation);

        public static Vector3I BlockLocalToGridCoords(Vector3I blockPosition, Vector3I blockLocal, MyBlockOrientation orientation)
        {
            orientation.GetMatrix(out var matrix);
            return blockPosition + Vector3I.Round(Vector3.TransformNormal((Vector3)blockLocal, matrix));
        }

        public static Vector3I GridCoordsToBlockLocal(Vector3I blockPosition, Vector3I gridCoords, MyBlockOrientation orientation)
        {
            orientation.GetMatrix(out var matrix);
            return Vector3I.Round(Vector3.TransformNormal((Vector3)(gridCoords - blockPosition), Matrix.Transpose(matrix)));
        }

        // In the block's frame: its fractured model's pieces' boxes (a piece's index its shape key), or its model's box.
        public HkShape GetCollisionShapeSafe() => Model is VRage.Models.MyFracturedCompoundModel fractured
            ? new HkListShape(fractured.ModelPartsList.ConvertAll(p => p.Model?.BoundingBox.Transform(p.Matrix)))
            : Model != null ? new HkListShape(new List<BoundingBox?> { Model.BoundingBox }) : HkShape.Empty;

        public override string ToString() => $"{DefinitionId} #{Id}";
    }
}
