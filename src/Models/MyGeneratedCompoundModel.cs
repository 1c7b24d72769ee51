/*
 * Combines a parent model with any number of attached parts, each placed by its own matrix, behind
 * the IMyModel interface. Asset name, dummies, bones, the single collision shape and ray
 * intersection come from the parent alone. The bounding box, the collision shape list and the
 * asset name list also take in every part. Parts are added one at a time, and Clear drops them
 * while keeping the parent.
 */
using System.Collections.Generic;
using Havok;
using VRage.Components.Physics;
using VRage.Game.Models;
using VRage.Library.Utils;
using VRage.Models;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Models
{
    /// <summary>
    /// A utility that makes it possible to put multiple <see cref="IMyModel"/>s together by using a parent model,
    /// which is the base that all parts get attached to.
    /// </summary>
    public class MyGeneratedCompoundModel : IMyModel
    {
        private readonly IMyModel m_parentModel;
        private readonly List<MyModelPart> m_modelParts = new List<MyModelPart>();

        public MyGeneratedCompoundModel(IMyModel parentModel)
        {
            m_parentModel = parentModel;
        }

        /// <summary>
        /// Only the parent's triangles are tested, so attached parts never report a hit.
        /// </summary>
        public bool GetIntersectionWithLine(ref LineD line, ref MyIntersectionResultLineTriangle result, IntersectionFlags flags = IntersectionFlags.ALL_TRIANGLES)
        {
            return m_parentModel.GetIntersectionWithLine(ref line, ref result, flags);
        }

        public void AddModelPart(MyModelPart modelPart)
        {
            m_modelParts.Add(modelPart);
        }

        public void Clear()
        {
            // Removes only the parts; the parent model stays.
            m_modelParts.Clear();
        }

        #region Implementation of IMyModel

        public string AssetName => m_parentModel.AssetName;

        public HkShape CollisionShape => m_parentModel.CollisionShape;

        public BoundingBox BoundingBox
        {
            get
            {
                // Starts from the parent's box and grows it by each part's box moved into parent
                // space by the part matrix, so with no parts it is just the parent's box.
                var boundingBox = m_parentModel.BoundingBox;
                foreach (var modelPart in ModelParts)
                {
                    var meshTmp = modelPart;
                    var meshBoundingBox = meshTmp.Model.BoundingBox;
                    meshBoundingBox = meshBoundingBox.Transform(ref meshTmp.Matrix);
                    boundingBox = boundingBox.Include(meshBoundingBox);
                }
                return boundingBox;
            }
        } 
        public IEnumerable<MyModelPart> ModelParts => m_modelParts;
        public IEnumerable<MyModelDummy> Dummies => m_parentModel.Dummies;
        public ICollection<MyModelBone> Bones => m_parentModel.Bones;

        public IEnumerable<HkShape> CollisionShapes
        {
            get
            {
                // The parent shape comes first, then one shape per part in the order the parts
                // were added.
                yield return m_parentModel.CollisionShape;
                foreach (var part in m_modelParts)
                {
                    yield return part.Model.CollisionShape;
                }
            }
        }

        public IEnumerable<string> AssetNames
        {
            get
            {
                yield return AssetName;
                foreach (var part in m_modelParts)
                {
                    yield return part.Model.AssetName;
                }
            }
        }

        #endregion

        public IMyModel ParentModel => m_parentModel;
    }
}
