using System;
using System.Linq;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Game.Entities.Planet;
using VRage.Utils;
using Medieval.Entities.Components.Trees;
using Medieval.WorldEnvironment.Modules;
using Medieval.Inventory.Items;
using Medieval.ObjectBuilders.Items;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Input.Devices.Mouse;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Input;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRage.Models;
using VRage.Voxels;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class TerrainTests
    {
        // The local character equips the item from its inventory and looks down at the ground in front of it.
        private static (MyEntity Character, MyPlanet Planet, Vector3D Target) EquipAndAim(GameRun run, string handItem)
        {
            var character = MySession.Static.LocalCharacter;
            ToolsTests.TakeUp(run, handItem);
            ToolsTests.Turn(character, 0, -MathHelper.PiOver4);
            run.Frames(1);
            var detected = character.Components.Get<MyTargetingComponentBase>().Detected;
            return (character, Assert.IsType<MyPlanet>(detected.Entity), detected.Position);
        }

        internal static string MaterialAt(MyPlanet planet, Vector3D world)
        {
            var local = world - planet.PositionLeftBottomCorner;
            return planet.Storage.GetMaterialAt(ref local)?.Id.SubtypeName;
        }

        // The ground's content around a point: the voxels next to the nearest one and itself.
        internal static int ContentAt(MyPlanet planet, Vector3D world)
        {
            var min = new Vector3I(Vector3D.Round(world - planet.PositionLeftBottomCorner)) - 1;
            var max = min + 2;
            var data = new MyStorageData();
            planet.Storage.ReadRange(data, MyStorageDataTypeFlags.Content, 0, ref min, ref max);
            return Enumerable.Range(0, data.SizeLinear).Sum(i => data.Content(i));
        }

        [Fact]
        public void AShovelDigsTheGroundIntoTheInventoryAndFillsItBack()
        {
            using var run = GameRun.Start(new[] { "Shovel.xml" }, "-quicklaunch");
            run.Frames(2);
            var (character, planet, target) = EquipAndAim(run, "Shovel");
            run.Frames(30);
            var dirt = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Dirt");
            character.GetInventory().AddItems(dirt, 50);
            var content = ContentAt(planet, target);

            ToolsTests.Click(run);
            var dug = ContentAt(planet, target);
            var dugDirt = character.GetInventory().GetItemAmount(dirt);
            Assert.True(dug < content);
            Assert.True(dugDirt > 50);

            ToolsTests.Click(run, MyMouseButtons.Right);
            Assert.True(ContentAt(planet, target) > dug);
            Assert.True(character.GetInventory().GetItemAmount(dirt) < dugDirt);
        }

        // On ground of ore, a shovel's fill and then its dig at the same aim: the aim meets the mound, and the soil laid is dug back.
        [Fact]
        public void AShovelDigsBackTheSoilItFilled()
        {
            using var run = GameRun.Start(new[] { "OrePlanet.xml", "Shovel.xml" }, "-quicklaunch");
            run.Frames(2);
            var (character, _, _) = EquipAndAim(run, "Shovel");
            run.Frames(30);
            var dirt = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Dirt");
            character.GetInventory().AddItems(dirt, 50);

            ToolsTests.Click(run, MyMouseButtons.Right);
            var left = character.GetInventory().GetItemAmount(dirt);
            ToolsTests.Click(run);

            Assert.True(left < 50);
            Assert.True(character.GetInventory().GetItemAmount(dirt) > left);
        }

        // Two digs at the same aim: the second meets the first one's hole and takes content from under it, from voxels that
        // the first could not reach (2 m: the shovel's radius and the metre of soft edge round it).
        [Fact]
        public void ASecondDigDigsUnderTheFirstOnesHole()
        {
            using var run = GameRun.Start(new[] { "Shovel.xml" }, "-quicklaunch");
            run.Frames(2);
            var (_, planet, target) = EquipAndAim(run, "Shovel");
            run.Frames(30);
            int Beyond()
            {
                var min = new Vector3I(Vector3D.Round(target - planet.PositionLeftBottomCorner)) - 4;
                var max = min + 8;
                var data = new MyStorageData();
                planet.Storage.ReadRange(data, MyStorageDataTypeFlags.Content, 0, ref min, ref max);
                var voxels = from x in Enumerable.Range(0, 9) from y in Enumerable.Range(0, 9) from z in Enumerable.Range(0, 9) select new Vector3I(x, y, z);
                return voxels.Where(v => Vector3D.Distance(planet.PositionLeftBottomCorner + min + v, target) >= 2).Sum(v => data.Content(data.ComputeLinear(ref v)));
            }

            ToolsTests.Click(run);
            var content = Beyond();
            ToolsTests.Click(run);

            Assert.True(Beyond() < content);
        }

        // Three stakes laid round the aim and tied by rope (the last tie after the spade has filled a mound there): inside their
        // loop the spade's digs take the mound down to the stakes' plane and no deeper.
        [Fact]
        public void InsideALoopOfStakesTheSpadeDigsDownToTheirPlane()
        {
            using var run = GameRun.Start(new[] { "Shovel.xml", "Rope.xml", "Landscaping.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var at = character.WorldMatrix;
            var stakeKit = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Stake");
            character.GetInventory().AddItems(stakeKit, 2);
            ToolsTests.TakeUp(run, stakeKit);
            // Behind on the right and left, and ahead beyond the aim (the ground there within the 5 m reach from the eyes).
            var stakes = new[] { at.Right * 3 - at.Forward, -at.Right * 3 - at.Forward, at.Forward * 4 }.Select(offset =>
            {
                ToolsTests.LookAt(character, at.Translation + offset);
                run.Frames(1);
                ToolsTests.Click(run);
                return MySession.Static.Scene.Entities.Where(e => e.Definition?.Id.SubtypeName == "Stake").OrderBy(e => Vector3D.Distance(e.PositionComp.GetPosition(), at.Translation + offset)).First();
            }).ToArray();
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Rope"), 4);
            var rope = ToolsTests.TakeUp(run, "Rope");
            void Tie(params MyEntity[] ends)
            {
                foreach (var end in ends)
                {
                    ToolsTests.LookAt(character, end.PositionComp.GetPosition() + at.Up * 0.25);
                    run.Frames(1);
                    ToolsTests.Click(run);
                }
            }
            Tie(stakes[2], stakes[0]);
            Tie(stakes[2], stakes[1]);
            var shovel = ToolsTests.TakeUp(run, "Shovel");
            ToolsTests.LookAt(character, at.Translation + at.Forward * 1.6);
            run.Frames(30);
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(at.Translation);
            var target = character.Components.Get<MyTargetingComponentBase>().Detected.Position;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Dirt"), 50);
            ToolsTests.Click(run, MyMouseButtons.Right);
            // The ground's content more than 1.1 m (the spade's soft metre) below the aimed ground, level with the stakes' plane through the
            // ground they stand on; each voxel at the centre of its cell, as the spade's cut at a plane takes it.
            int Below()
            {
                var min = new Vector3I(Vector3D.Round(target - planet.PositionLeftBottomCorner)) - 4;
                var data = new MyStorageData();
                var max = min + 8;
                planet.Storage.ReadRange(data, MyStorageDataTypeFlags.Content, 0, ref min, ref max);
                var voxels = from x in Enumerable.Range(0, 9) from y in Enumerable.Range(0, 9) from z in Enumerable.Range(0, 9) select new Vector3I(x, y, z);
                return voxels.Where(v => Vector3D.Dot(planet.PositionLeftBottomCorner + min + v + 0.5 - target, at.Up) < -1.1).Sum(v => data.Content(data.ComputeLinear(ref v)));
            }
            var below = Below();
            Assert.True(ContentAt(planet, target + at.Up) > 0);

            Gui.InGameScreensTests.Tap(run, rope);
            Tie(stakes[0], stakes[1]);
            Gui.InGameScreensTests.Tap(run, shovel);
            ToolsTests.LookAt(character, at.Translation + at.Forward * 1.6);
            run.Frames(1);
            for (var i = 0; i < 6; i++)
                ToolsTests.Click(run);

            // The mound that the aim met 1.4 m up is dug away down to the plane (the aim meets the ground no higher); the ground below is whole.
            Assert.True(Vector3D.Dot(character.Components.Get<MyTargetingComponentBase>().Detected.Position - target, at.Up) < 0.2);
            Assert.Equal(below, Below());
        }

        [Fact]
        public void APickaxeMinesTheOreItIsAimedAt()
        {
            using var run = GameRun.Start(new[] { "OrePlanet.xml", "Pickaxe.xml" }, "-quicklaunch");
            run.Frames(2);
            var (character, planet, target) = EquipAndAim(run, "Pickaxe");
            run.Frames(30);
            var content = ContentAt(planet, target);

            ToolsTests.Click(run);

            Assert.True(ContentAt(planet, target) < content);
            Assert.True(character.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Ore")) > 0);
        }
        [Fact]
        public void AProspectingToolReportsTheOreBelow()
        {
            using var run = GameRun.Start(new[] { "OrePlanet.xml", "Prospector.xml" }, "-quicklaunch");
            run.Frames(2);

            EquipAndAim(run, "Prospector");

            var texts = MyHud.Notifications.Shown.Select(x => x.GetText()).ToList();
            Assert.Contains(MyTexts.GetString(MyMedievalTexts.Notification_ProspectingTool_ResourceFound), texts);
            Assert.DoesNotContain(MyTexts.GetString(MyMedievalTexts.Notification_ProspectingTool_NoResources), texts);
        }
        [Fact]
        public void ATreasureMapPointsAtItsPlaceWhereTheLootIsFound()
        {
            using var run = GameRun.Start(new[] { "TreasureMap.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.GetPosition());
            var mapId = new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItem), "TreasureMap");
            ToolsTests.TakeUp(run, mapId);
            var map = (MyTreasureMapItem)character.GetInventory().FindItem(mapId);

            // Where a picked place is not valid, the map is unclear and picks again on its next update.
            for (var i = 0; i < 600 && map.TreasureLocation == null; i++)
                run.Frames(1);
            Assert.Equal(planet.AverageRadius, (map.TreasureLocation.Value - planet.GetPosition()).Length(), 1);
            Assert.NotEmpty(MyHud.Notifications.Shown);

            // The character turns toward the place and walks there (up to half the planet's round, some 40000 frames), the forward key
            // held until the map is used up.
            ToolsTests.LookAt(character, map.TreasureLocation.Value);
            MyInput.Static.SetKey(MyKeys.W, true);
            for (var i = 0; i < 60000 && character.GetInventory().FindItem(mapId) != null; i++)
                run.Frames(1);
            MyInput.Static.SetKey(MyKeys.W, false);
            run.Frames(15);
            var chest = MySession.Static.Scene.Entities.Single(x => x.Definition?.Id.SubtypeName == "Chest");
            Assert.Equal(5, chest.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Gold")));
            Assert.Null(character.GetInventory().FindItem(mapId));
        }

        [Fact]
        public void APlowPlowsTheSoil()
        {
            using var run = GameRun.Start(new[] { "Plow.xml" }, "-quicklaunch");
            run.Frames(2);
            var (character, planet, target) = EquipAndAim(run, "Plow");
            Assert.Equal("Soil", MaterialAt(planet, target));

            ToolsTests.Click(run);

            Assert.Equal("PlowedSoil", MaterialAt(planet, target));
        }
        [Fact]
        public void ASeedBagPlantsOnPlowedSoilAndTheCropGrows()
        {
            using var run = GameRun.Start(new[] { "Plow.xml", "SeedBag.xml" }, "-quicklaunch");
            run.Frames(2);
            var (character, planet, target) = EquipAndAim(run, "Plow");
            ToolsTests.Click(run);
            ToolsTests.TakeUp(run, new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "WheatSeeds"));

            ToolsTests.Click(run);

            Assert.Equal("PlantedSoil", MaterialAt(planet, target));
            var field = planet.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(target).DataView.LogicalSectors[0];
            var gather = MyStringHash.GetOrCompute("Gather");
            Assert.Single(field.Items);
            Assert.False(field.SupportsAction(0, gather));
            // The ripe crop's model, filled here: a box and its use dummy.
            var model = MyModels.GetModel(@"Models\Wheat.mwm");
            model.BoundingBox = new BoundingBox(-0.5f * Vector3.One, 0.5f * Vector3.One);
            model.Dummies["gatherable"] = new VRageRender.Import.MyModelDummy { Name = "gatherable", Matrix = Matrix.Identity };
            run.Game.Update(TimeSpan.FromSeconds(61));
            Assert.True(field.SupportsAction(0, gather));
            // Ripe, the crop looked at is harvested with Use.
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.E);
            Assert.Equal(2, character.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Wheat")));
        }
        // The oak's model (Trees.xml), filled here (again, as models stay loaded): a stump and a trunk.
        internal static void FillOakModel()
        {
            var oak = MyModels.GetModel(@"Models\Oak.mwm");
            oak.BoundingBox = new BoundingBox(new Vector3(-0.5f, -1, -0.5f), new Vector3(0.5f, 8, 0.5f));
            oak.ModelParts.Clear();
            foreach (var (name, bottom, top) in new[] { (@"Models\OakStump.mwm", -1f, 1.5f), (@"Models\OakTrunk.mwm", 1.5f, 8f) })
            {
                var part = MyModels.GetModel(name);
                part.BoundingBox = new BoundingBox(new Vector3(-0.5f, bottom, -0.5f), new Vector3(0.5f, top, 0.5f));
                oak.ModelParts.Add(new MyModelPart(part, Matrix.Identity));
            }
        }

        // A planted oak (a tree item of the planet's environment sector) is cut through by an axe at the character's
        // height: the game's cutting splits its trunk off its stump; the stump stays fixed, the trunk falls free.
        [Fact]
        public void AnAxeFellsATree()
        {
            using var run = GameRun.Start(new[] { "Trees.xml" }, "-quicklaunch");
            run.Frames(2);
            FillOakModel();
            var (character, _, _) = EquipAndAim(run, "Axe");
            // The sapling bag's slot key puts the axe away; the axe's (the first slot's) takes it up again.
            ToolsTests.TakeUp(run, new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "OakSapling"));
            ToolsTests.Click(run);
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);
            // The character looks straight ahead at the oak, then at the felled trunk, then down at the stump.
            ToolsTests.Turn(character, 0, 0);
            var targeting = character.Components.Get<MyTargetingComponentBase>();
            var sector = Assert.IsType<MyEnvironmentSector>(targeting.Detected.Entity);

            ToolsTests.Click(run);

            var pieces = MySession.Static.Scene.Entities.Where(x => x.Get<MyCuttableTreeComponent>() != null).ToList();
            Assert.Equal(2, pieces.Count);
            var trunk = pieces.Single(x => ((MyFracturedCompoundModel)x.Model).ModelPartsList[1].Model != null);
            var stump = pieces.Single(x => ((MyFracturedCompoundModel)x.Model).ModelPartsList[0].Model != null);
            Assert.False(trunk.Physics.IsStatic);
            Assert.True(stump.Physics.IsStatic);

            // Each looked at on its axis, the stump a metre up (the ground before its foot can stand higher than the foot).
            foreach (var (piece, height) in new[] { (trunk, 2.5), (stump, 1.0) })
            {
                ToolsTests.LookAt(character, Vector3D.Transform(new Vector3D(0, height, 0), piece.WorldMatrix));
                run.Frames(1);
                Assert.Same(piece, targeting.Detected.Entity);
                ToolsTests.Click(run);
            }
            run.Frames(1);
            Assert.True(trunk.Closed && stump.Closed);
            Assert.Equal(2, MySession.Static.Scene.Entities.OfType<MyFloatingObject>().Single().Item.Amount);
            sector.DataView.GetStorage(0, out var item, out var storage);
            Assert.False(storage.SupportsAction(item, MyCuttableEnvironmentModule.CutAction));
        }
    }
}
