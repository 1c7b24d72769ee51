/*
 * Checks values read from Data/Slips.xml by loading definitions directly, without starting a game:
 * block integrity and the combat component's angle-to-region mapping. It also checks that each
 * alias area state draws with the same colour as its canonical state.
 */
using System;
using System.IO;
using Medieval.Definitions.Block;
using Medieval.Definitions.Components;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions.Block;
using VRage.Game;
using VRageMath;
using Xunit;
using AreaState = Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState;

namespace Medieval.Game.Tests
{
    public class SlipsTests
    {
        [Fact]
        public void BlockIntegrityAndHitRegionsComeFromTheirData()
        {
            // Unload in the finally keeps these definitions from leaking into other tests even
            // when an assertion fails.
            try
            {
                MyDefinitionManager.LoadFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Slips.xml"));

                Assert.Equal(240u, MyDefinitionManager.Get<MyBuildableBlockDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_BuildableBlockDefinition), "Wall")).MaxIntegrity);
                Assert.Equal(1u, MyDefinitionManager.Get<MyBuildableBlockDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_BuildableBlockDefinition), "Plain")).MaxIntegrity);

                var combat = MyDefinitionManager.Get<MyCombatComponentDefinition>("Slips");
                // 405° = 360° + 45°, so an angle past a full turn wraps back to the same Right
                // region.
                Assert.Equal(HitRegion.Right, combat.GetRegion(MathHelper.ToRadians(45)));
                Assert.Equal(HitRegion.Right, combat.GetRegion(MathHelper.ToRadians(405)));
                // A negative angle is accepted too: -90° maps to Back.
                Assert.Equal(HitRegion.Back, combat.GetRegion(MathHelper.ToRadians(-90)));
            }
            finally
            {
                MyDefinitionManager.Unload();
            }
        }

        [Fact]
        public void AreaStateNamesOfOneStateAreThatState()
        {
            // The area system's colours: None is the one drawn for Unclaimed, Claimed for Owned.
            foreach (var (state, names) in new[] {
                (AreaState.None, new[] { AreaState.Unclaimed, AreaState.Unowned, AreaState.Empty }),
                (AreaState.Claimed, new[] { AreaState.Owned, AreaState.Occupied }),
                (AreaState.Contested, new[] { AreaState.Conquering }) })
                foreach (var name in names)
                    Assert.Equal(MyAreaOwnershipSystem.GetStateColor(state), MyAreaOwnershipSystem.GetStateColor(name));
        }
    }
}
