/*
 * Checks and loads a signpost layout: a target material with a positive size, plus an optional
 * icon rectangle and an optional text rectangle. At least one of the two must be present, and each
 * one given needs a positive width and height. The material size is recomputed through Log2 and
 * Pow2. When the result differs from the given size, an error is logged and the recomputed size is
 * the one stored. Any failed check throws MyDefinitionException.
 */
using Medieval.ObjectBuilders.Definitions.Components;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_SignpostComponentDefinition))]
    public class MySignpostComponentDefinition : MyMultiComponentDefinition
    {
        /// <summary>
        /// Pairs the target material name with its size. ToString prints "null" when the name is
        /// missing.
        /// </summary>
        public struct SignpostMaterial
        {
            public string Target;
            public Vector2 Size;

            public override string ToString()
            {
                return string.Format("{0}:({1},{2})",
                    Target ?? "null",
                    Size.X,
                    Size.Y);
            }
        }

        /// <summary>
        /// A rectangle given as a position and a size, taken as-is from the builder.
        /// </summary>
        public struct SignpostElement
        {
            public Vector2 Position;
            public Vector2 Size;

            public override string ToString() => string.Format("({0},{1}):({2},{3})", Position.X, Position.Y, Size.X, Size.Y);
        }

        public SignpostMaterial Material;
        public SignpostElement? Icon;
        public SignpostElement? Text;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_SignpostComponentDefinition)builder;

            if (string.IsNullOrEmpty(ob.Material.Target))
                throw new MyDefinitionException("You need to specify target material");
            if (ob.Material.Width <= 0 || ob.Material.Height <= 0)
                throw new MyDefinitionException("Material size cannot be zero");

            // The given size is rebuilt from its base-2 logarithm, so a mismatch with the original
            // shows the value was not a power of two.
            var actualWidth = MathHelper.Pow2(MathHelper.Log2(ob.Material.Width));
            var actualHeight = MathHelper.Pow2(MathHelper.Log2(ob.Material.Height));

            if (actualWidth != ob.Material.Width || actualHeight != ob.Material.Height)
            {
                Log.Error($"Non-power-of-2 material size specified for Signpost Component with ID: {this.Id}");
            }

            // Stores the recomputed size, not the one given, so a mismatch logs an error but does
            // not stop loading.
            Material = new SignpostMaterial()
            {
                Target = ob.Material.Target,
                Size = new Vector2(actualWidth, actualHeight)
            };

            if (ob.Icon.HasValue)
            {
                if (ob.Icon.Value.Height <= 0 || ob.Icon.Value.Width <= 0)
                    throw new MyDefinitionException("Icon size cannot be zero");

                Icon = new SignpostElement()
                {
                    Position = new Vector2(ob.Icon.Value.X, ob.Icon.Value.Y),
                    Size = new Vector2(ob.Icon.Value.Width, ob.Icon.Value.Height)
                };
            }

            if (ob.Text.HasValue)
            {
                if (ob.Text.Value.Height <= 0 || ob.Text.Value.Width <= 0)
                    throw new MyDefinitionException("Text size cannot be zero");

                Text = new SignpostElement()
                {
                    Position = new Vector2(ob.Text.Value.X, ob.Text.Value.Y),
                    Size = new Vector2(ob.Text.Value.Width, ob.Text.Value.Height)
                };
            }

            // This check runs after Icon and Text have been assigned, so it only fails when both
            // are absent from the builder.
            if (!ob.Icon.HasValue && !ob.Text.HasValue)
                throw new MyDefinitionException("You need to specify icon, text or both!");
        }
    }
}
