/*
 * Makes a block a mechanical power source whose output depends on its height above the nearest
 * planet's surface. Power is recomputed when the block enters the scene and whenever it moves, and
 * the owning group is told to recalculate only when the value changes. A non-positive
 * MaxAltitudeDelta in the definition turns off the height check and gives full output.
 */
using Medieval.Definitions.MechanicalPower;
using Medieval.ObjectBuilders.Components.MechanicalPower;
using Sandbox.Game.Entities;
using System.Linq;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Components;
using VRage.Library.Utils;
using VRage.ObjectBuilders;
using VRageMath;
using System;

namespace Medieval.MechanicalPower
{
    [MyComponent(typeof(MyObjectBuilder_BlockWindmillComponent))]
    public class MyBlockWindmillComponent : MyMechanicalSourceComponent
    {
        private MyBlockWindmillComponentDefinition m_definition = null;


        public override string DebugName => "Mechanical Windmill";

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyBlockWindmillComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            Entity.PositionComp.OnPositionChanged += OnPosChanged;
            CalculatePowerOutput();
        }

        void OnPosChanged(MyPositionComponentBase obj)
        {
            CalculatePowerOutput();
        }

        void CalculatePowerOutput()
        {
            var oldPower = Power;
            Power = 0;

            if (m_definition == null) { return; }

            // Example: with MaxAltitudeDelta of 0 the windmill yields MaxPowerOutput wherever it
            // stands, even with no planet nearby.
            if (m_definition.MaxAltitudeDelta <= 0f)
            {
                Power = m_definition.MaxPowerOutput;

                if (oldPower != this.Power)
                {
                    if (this.Group != null)
                        this.Group.Recalculate();
                }

                return;
            }
            else
            {
                var myPos = Entity.WorldMatrix.Translation;
                var myClosestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(myPos);

                // With no planet found, Power stays zero.
                if (myClosestPlanet != null)
                {
                    {
                        var surfacePoint = myClosestPlanet.GetClosestSurfacePointGlobal(ref myPos);

                        var surfaceOffset = surfacePoint - myClosestPlanet.WorldMatrix.Translation;

                        var surfaceDistanceSquared = surfaceOffset.LengthSquared();

                        var positionOffset = myPos - myClosestPlanet.WorldMatrix.Translation;

                        var positionDistanceSquared = positionOffset.LengthSquared();

                        // Compares squared distances from the planet centre: if the surface point
                        // is at least as far out as the block, the block is at or below ground and
                        // Power stays zero.
                        if (surfaceDistanceSquared >= positionDistanceSquared)
                        {
                            if (oldPower != this.Power)
                            {
                                if (this.Group != null)
                                    this.Group.Recalculate();
                            }

                            return;
                        }

                        var surfaceToPosition = myPos - myClosestPlanet.GetClosestSurfacePointGlobal(ref myPos);

                        var altitudeVector = surfaceToPosition;

                        // Height above the closest surface point in world units, passed with
                        // MaxAltitudeDelta to the definition's interpolation to get an output
                        // ratio.
                        var relativeAltitude = (float)altitudeVector.Length();


                        var outputRatio = InterpolationEquationsF.Interpolate(
                            m_definition.PowerInterpolation,
                            relativeAltitude, 0f, 1f,
                            m_definition.MaxAltitudeDelta);

                        // The ratio is capped at 1 and the product is floored: with MaxPowerOutput
                        // 100, a ratio of 0.456 gives 45 and a ratio of 1.3 gives 100.
                        var maxPowerOutput = Math.Min(1f, outputRatio);
                        Power = (int)Math.Floor(m_definition.MaxPowerOutput * maxPowerOutput);
                    }
                }
            }

            if (oldPower != this.Power)
            {
                if (this.Group != null)
                    this.Group.Recalculate();
            }
        }

        
    }
}
