/*
 * Turns a builder's forward and up vectors into a single attachment orientation quaternion at load
 * time. Init passes both vectors to CreateForwardUp. That method normalizes them, throws if they
 * are not close to perpendicular, and otherwise builds the quaternion from the normalized pair.
 */
using VRage.Components;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.Components.Mechanical;
using System;
using System.Runtime.CompilerServices;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components.Mechanics
{
    /// <summary>
    /// Baseline mechanical attachment component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_MechanicalAttachmentComponentDefinition))]
    public class MyMechanicalAttachmentComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Identification orientation.
        /// </summary>
        public Quaternion AttachmentOrientation;

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_MechanicalAttachmentComponentDefinition)builder;
            AttachmentOrientation = CreateForwardUp(ob.Forward, ob.Up);
        }

        private Quaternion CreateForwardUp(Vector3 forward, Vector3 up)
        {
            // The vectors are normalized first, so their lengths in the builder do not matter and
            // the dot product below is the cosine of the angle between them.
            forward = Vector3.Normalize(forward);
            up = Vector3.Normalize(up);
            // A limit of 0.01 on the cosine allows about 0.6 degrees of deviation from a right
            // angle. For example, forward (0,0,-1) and up (0,1,0) have a dot product of 0 and
            // pass.
            if (Math.Abs(Vector3.Dot(forward, up)) > 0.01)
            {
                throw new InitializationException(
                    (FormattableString)$"Forward({forward}) and up({up}) vectors are not perpendicular.");
            }

            return Quaternion.CreateFromForwardUp(forward, up);
        }
    }
}
