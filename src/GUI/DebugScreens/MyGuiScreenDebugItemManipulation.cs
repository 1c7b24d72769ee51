/*
 * A debug screen for adding and removing environment items on the current planet by pointing the
 * camera at the ground. Each Draw casts a ray 10 units forward from the camera. It works out
 * whether an existing item was hit or whether a free lod-0 spot was found, and it draws nearby
 * items for reference. The results of that frame go into shared fields (m_hitItem, m_storage,
 * m_placeFound, m_itemPos, m_itemOrient), which AddItem and RemoveItem then use from the buttons
 * or the pushed input actions. The type combo is rebuilt whenever the planet's environment
 * component changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Graphics.GUI;
using Medieval.GUI.Hud;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Gui;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Utils;
using VRage.ObjectBuilders;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.DebugScreens
{
    [StaticEventOwner]
    [MyDebugScreen("Medieval", "Env. items")]
    public class MyGuiScreenDebugItemManipulation : MyGuiScreenDebugBase
    {
        string m_itemType;
        /// <summary>
        /// Compared against the planet's component on every Draw, so a planet change triggers
        /// UpdateTypes.
        /// </summary>
        MyPlanetEnvironmentComponent m_env;
        MyGuiControlCombobox m_typesCombo;
        string m_subtype;
        /// <summary>
        /// Storage of the lod-0 sector under the camera. It is assigned only in Draw's non-sector
        /// branch, so otherwise it keeps the value from an earlier frame.
        /// </summary>
        MyEnvironmentStorage m_storage;
        /// <summary>
        /// Index into m_storage.Items of the item under the cursor, or negative when none. AddItem
        /// acts only when it is negative and RemoveItem only when it is not.
        /// </summary>
        int m_hitItem;
        /// <summary>
        /// Reset to false at the start of each planet Draw and set true only when a free spot on a
        /// lod-0 sector was found.
        /// </summary>
        bool m_placeFound;
        Vector3D m_itemPos;
        Quaternion m_itemOrient;
        MyGuiControlLabel m_removeLabel;
        MyGuiControlLabel m_sector;
        MyInputContext m_inputContext;

        #region Overrides

        /// <summary>
        /// Controls are built right away so that m_typesCombo and the labels exist before the first
        /// Draw.
        /// </summary>
        public MyGuiScreenDebugItemManipulation() : base(null, false)
        {
            this.RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugItemManipulation";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Starts the layout at the top-left of the screen, offset inward and below the caption
            // area.
            m_currentPosition = -m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            this.AddShareFocusHint();
            Spacing = 0.01f;
            this.AddCaption("Env. Item Manipulation", Color.Yellow.ToVector4());
            
            AddLabel("Add Item:", Color.White.ToVector4(), 1f);
            AddLabel("Type:", Color.Yellow.ToVector4(), 0.7f);
            m_typesCombo = AddCombo();

            m_sector = AddLabel("Sector: ", Color.White.ToVector4(), 1f);
            m_removeLabel = AddLabel("Active Item:", Color.White.ToVector4(), 1f);

            m_currentPosition.Y += 0.03f;
            AddButton("Add", (x) => AddItem());
            AddButton("Remove", (x) => RemoveItem());

            m_currentPosition.Y += 0.03f;
            AddLabel("Active shortcuts while screen is open:", Color.White.ToVector4(), 0.7f);
            AddLabel("Primary Action: Add Item", Color.Yellow.ToVector4(), 0.7f);
            AddLabel("Secondary Action: Remove Item", Color.Yellow.ToVector4(), 0.7f);
            AddLabel("Scroll Up: Select Previous Item", Color.Yellow.ToVector4(), 0.7f);
            AddLabel("Scroll Down: Select Next Item", Color.Yellow.ToVector4(), 0.7f);

            m_currentPosition.Y += 0.02f;
            AddLabel("Warning: Closing this screen via", Color.OrangeRed.ToVector4(), 0.7f);
            AddLabel("checkbox while an item is selected", Color.OrangeRed.ToVector4(), 0.7f);
            AddLabel("without holding alt will place item!", Color.OrangeRed.ToVector4(), 0.7f);
        }

        /// <summary>
        /// A new input context is created on every show and pushed so these actions take effect.
        /// OnClosed pops it, so show and close must stay paired.
        /// </summary>
        protected override void OnShow()
        {
            m_inputContext = new MyInputContext(GetFriendlyName());
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ToolPrimary"), OnPrimaryClicked);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ToolSecondary"), OnSecondaryClicked);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ScrollUp"), OnScrolledUp);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ScrollDown"), OnScrolledDown);
            m_inputContext.Push();
            base.OnShow();
        }

        protected override void OnClosed()
        {
            m_inputContext.Pop();
            base.OnClosed();
        }

        /// <summary>
        /// Removes the item found by the last Draw. The index is not checked against the storage
        /// size here.
        /// </summary>
        private void RemoveItem()
        {
            if (m_hitItem < 0)
                return;

            if (m_storage != null)
                m_storage.RemoveItem(m_hitItem);
        }

        /// <summary>
        /// Placing is refused while the cursor is on an existing item, so items never stack on one
        /// another through this screen.
        /// </summary>
        private void AddItem()
        {
            if (m_hitItem >= 0)
                return;

            // The combo key is the environment definition index set up in UpdateTypes. It is -1
            // when nothing is selected.
            long id = m_typesCombo.GetSelectedKey();
            if (id <= -1)
            {
                MyHud.Notifications.Add(new MyHudNotification(MyStringId.GetOrCompute("Select an item type first!"), 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR));
                return;
            } 
            
            if (m_storage == null)
            {
                MyHud.Notifications.Add(new MyHudNotification(MyStringId.GetOrCompute("Cannot place an item outside of a lod0 sector."), 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR));
                return;
            }
            
            // Without a free spot found this frame, the call does nothing and shows no
            // notification.
            if (m_placeFound)
            {
                m_storage.AddItem(m_itemPos, m_itemOrient, (short)id);
            }
        }

        void OnPrimaryClicked(ref MyInputContext.ActionEvent action)
        {
        	// While alt is held, the action is ignored. This lets the user use the cursor without
        	// placing or removing items.
        	if(MyInput.Static.IsAnyAltKeyDown())
        		return;
            AddItem();
        }

        void OnSecondaryClicked(ref MyInputContext.ActionEvent action)
        {
            if(MyInput.Static.IsAnyAltKeyDown())
        		return;
        	
            RemoveItem();
        }

        void OnScrolledUp(ref MyInputContext.ActionEvent action)
        {
        	if(MyInput.Static.IsAnyAltKeyDown())
        		return;
            int index = m_typesCombo.GetSelectedIndex();
            // Stops at the first entry, and also when nothing is selected (index -1).
            if (index <= 0)
                return;
            
            m_typesCombo.SelectItemByIndex(index - 1);
        }

        void OnScrolledDown(ref MyInputContext.ActionEvent action)
        {
			if(MyInput.Static.IsAnyAltKeyDown())
        		return;        	
            int index = m_typesCombo.GetSelectedIndex();
            // Stops at the last entry. With nothing selected (index -1) and, say, 5 items, -1 >= 4
            // fails, so index 0 is selected.
            if (index >= m_typesCombo.GetItemsCount() - 1)
                return;
            
            m_typesCombo.SelectItemByIndex(index + 1);
        }

        public override bool Draw()
        {
            
            if (MySession.Static != null)
            {
                var planet = MyGuiScreenHudMedieval.Planet;

                if (planet != null)
                {
                    var planetPos = planet.PositionComp.GetPosition();

                    var env = planet.Components.Get<MyPlanetEnvironmentComponent>();
                    // Refreshes the type list only when the environment component changes, not
                    // every frame.
                    if (m_env != env)
                    {
                        m_env = env;
                        UpdateTypes();
                    }

                    MatrixD camera = MySector.ActiveCamera.GetWorldMatrix();
                    var sourcePoint = camera.Translation;
                    // The placement reach is 10 units along the camera's forward axis.
                    var targetPoint = sourcePoint + camera.Forward * 10;
                    MyPhysicsSandbox.HitInfo result;
                    m_placeFound = false;

                    if (MyPhysicsSandbox.CastRay(sourcePoint, targetPoint, out result, 28, true))
                    {
                        // m_hitItem is not reset when the entity is null or the ray misses, so it
                        // keeps its previous value.
                        var entity = result.HkHitInfo.GetHitEntity();
                        if (entity != null)
                        {
                            m_itemPos = result.Position;
                            DrawNearby(m_itemPos);
                            var sector = entity as MyEnvironmentSector;
                            if (sector != null)
                            {
                                // When the ray hits a sector's own shape, the shape key maps to
                                // the item index. A failed lookup is stored as -1.
                                if (!sector.GetItemFromShapeKey(result.HkHitInfo.GetShapeKey(0), out m_hitItem))
                                    m_hitItem = -1;
                            }
                            else
                            {
                                // The sector lookup uses the camera position, relative to the
                                // planet's center, rather than the hit point.
                                var sectorPos = MySector.ActiveCamera.GetPosition() - m_env.Entity.PositionComp.GetPosition();
                                sector = m_env.GetSectorForPosition(sectorPos);
                                // Only lod-0 sectors are editable, and their first logical
                                // sector's storage receives additions.
                                if (sector != null && sector.DataView != null && sector.DataView.Lod == 0)
                                {
                                    m_storage = sector.DataView.LogicalSectors[0];
                                    // An item counts as hit if it lies within 0.4 units of the hit
                                    // point. Otherwise the result is negative and the spot is
                                    // free.
                                    m_hitItem = m_storage.GetClosestItemInside(result.Position, 0.4f);
                                    MyRenderProxy.DebugDrawSphere(m_itemPos, 0.07f, Color.White, 1f, smooth: true);
                                    if (m_hitItem < 0)
                                    {
                                        // Set item params...
                                        var normal = Vector3.Normalize(m_itemPos - planetPos);
                                        // Seeding with the position hash gives the same yaw each
                                        // frame while the cursor stays on the same point.
                                        GenerateRotation(ref normal, result.Position.GetHashCode(), out m_itemOrient);
                                        MyRenderProxy.DebugDrawSphere(m_itemPos, 0.4f, Color.Green, 1f, smooth: true);
                                        m_placeFound = true;
                                        m_removeLabel.Text = "Active item:";
                                        m_sector.Text = "Sector:";
                                    }
                                }
                            }

                            if (m_storage != null && m_hitItem >= 0)
                            {
                                // Guards against an index left over from another storage or from
                                // before a removal.
                                if (m_hitItem < m_storage.Items.Count)
                                {
                                    MyRenderProxy.DebugDrawSphere(m_itemPos, 0.4f, Color.Yellow, 1f, smooth: true);
                                    // Item positions are stored relative to their storage, so
                                    // RelativePos is added to get a world position.
                                    var pos = m_storage.Items[m_hitItem].Position + m_storage.RelativePos;
                                    MyRenderProxy.DebugDrawSphere(pos, 0.07f, Color.Orange, 1f, smooth: true);
                                    MyRenderProxy.DebugDrawSphere(pos, 0.07f, new Color(Color.Orange, 0.4f), 1f, depthRead: false);
                                    MyEnvironmentItemDefinition? definition = m_storage.Owner.GetItemDefinitionFromIndex(m_storage.Items[m_hitItem].DefinitionIndex);
                                    m_removeLabel.Text = $"Active item:\n{definition} {m_hitItem}";
                                    m_sector.Text = $"Sector: {m_storage.Id}";
                                }
                            }
                        }
                    }
                    else
                    {
                        DrawNearby(targetPoint);
                    }
                }
            }

            return base.Draw();
        }

        #endregion

        #region Util

        /// <summary>
        /// Builds an item orientation whose up axis follows zenith, with a random yaw around it.
        /// The yaw is 2π times the seeded uniform value.
        /// </summary>
        private static void GenerateRotation(ref Vector3 zenith, int seed, out Quaternion orientation)
        {
            float yaw = 2f * MathHelper.Pi * MyHashUtils.UniformFloatFromSeed(seed);
            orientation = Quaternion.CreateFromAxisAngle(zenith, yaw);
            // (z, 0, -x, 1+y) normalized is the shortest-arc rotation from +Y to zenith. Its axis
            // is Up × zenith and its w is 1 + Up·zenith. This is composed with the yaw about
            // zenith.
            orientation *= Quaternion.Normalize(new Quaternion(zenith.Z, 0f, -zenith.X, 1f + zenith.Y));
        }

        /// <summary>
        /// Looks up the orientation of the given normal on the cubemap face, cast from the face
        /// number, and multiplies it into rotation.
        /// </summary>
        private static void AddRoll(float maxRoll, ref Vector3 normal, int face, ref Quaternion rotation)
        {
            Quaternion orient;
            var faceDir = (Base6Directions.Direction)face;
            MyEnvironmentCubemapHelper.GetNormalOrientation(faceDir, normal, out orient);
            Vector3 axis;
            float angle;
            orient.GetAxisAngle(out axis, out angle);
            rotation *= orient;
        }

        #endregion

        /// <summary>
        /// Debug view of nearby items.
        /// </summary>
        private void DrawNearby(Vector3D itemPos)
        {
            // Nothing is drawn until Draw has found an environment component.
            if (m_env == null)
                return;

            var range = 10f;
            
            List<MyEntity> sectors;
            List<int> items;
            List<MySurfaceParams> paramList = new List<MySurfaceParams>();

            var pos = new List<Vector3>();
            // A single sample at zero offset, so paramList[0] describes the surface at itemPos
            // itself.
            pos.Add(Vector3.Zero);
            var f = new BoundingBoxD(itemPos - 2, itemPos + 2);
            m_env.QuerySurfaceParameters(itemPos, ref f, pos, paramList);            
            var zenith = paramList[0].Zenith;
            var normal = paramList[0].Normal;
            var face = paramList[0].Face;
            // The sampled position is an offset, so itemPos is added to place the preview arrow.
            var testPos = paramList[0].Position + itemPos;
            Quaternion testOrient;
            // A fixed seed of 88 keeps the preview arrow's yaw steady from frame to frame.
            GenerateRotation(ref zenith, 88, out testOrient);
            AddRoll(1f, ref normal, face, ref testOrient);
            // The arrow shows where the item's local up axis would point after the rotation and
            // roll.
            var testTransf = Vector3D.Transform(Vector3D.Up, testOrient);

            MyRenderProxy.DebugDrawArrow3D(testPos, testPos + testTransf, Color.Coral, Color.Coral);

            var bb = new BoundingBoxD(itemPos - range, itemPos + range);
            var hierarchy = m_env.Entity.Hierarchy;
            // Pooled lists are returned at the end. Every path after this must reach the two
            // Return calls.
            sectors = PoolManager.Get<List<MyEntity>>();
            hierarchy.QueryBounds(ref bb, sectors);

            items = PoolManager.Get<List<int>>();
            var rangeSq = range * range;
            // Each entity returned by the hierarchy query is cast to MyEnvironmentSector by the
            // foreach.
            foreach (MyEnvironmentSector sector in sectors)
            {
                if (sector.DataView != null && sector.DataView.Lod == 0)
                {
                    var storage = sector.DataView.LogicalSectors[0];
                    storage.GetItemsInRange(itemPos, range, items);
                    var itemsList = storage.Items;
                    for (int i = 0; i < items.Count; i++)
                    {
                        var item = itemsList[items[i]];
                        var itemPos2 = item.Position + storage.RelativePos;
                        var distSq = (float)Vector3D.DistanceSquared(itemPos2, itemPos);
                        // The alpha fades with squared distance. At 0 units it is 1, at 5 units it
                        // is 1 - 25/100 = 0.75, and at 10 units it is 0.
                        var dist = 1 - (distSq / rangeSq);

                        var testTransf2 = Vector3D.Transform(Vector3D.Up, item.Rotation);
                        var color = new Color(Color.RoyalBlue, dist);
                        MyRenderProxy.DebugDrawSphere(itemPos2, 0.07f, color, 1, smooth: true);
                        MyRenderProxy.DebugDrawSphere(itemPos2, 0.5f, color, 1);
                        MyRenderProxy.DebugDrawArrow3D(itemPos2, itemPos2 + testTransf2, color, color);
                    }
                    // The index list is cleared so the next sector's query starts from an empty
                    // list.
                    items.Clear();
                }
            }
            PoolManager.Return(ref items);
            PoolManager.Return(ref sectors);
        }

        /// <summary>
        /// Fills the combo so that each entry's key is the definition index that AddItem passes to
        /// the storage.
        /// </summary>
        private void UpdateTypes()
        {
            m_typesCombo.ClearItems();

            Dictionary<short, string> names = new Dictionary<short, string>();
            foreach (var value in m_env.Definitions)
            {
                // Entries from Definitions get the keys 0, 1, 2, … in enumeration order, so Add
                // never meets a duplicate key.
                names.Add((short)names.Count, value.ToString());
            }
            foreach (var crop in MyDefinitionManager.GetOfType<MyFarmableEnvironmentItemDefinition>())
            {
                var env = new MyEnvironmentItemDefinition(m_env.EnvironmentDefinition.Types.GetTypeDefinition("Farmable"), crop.Id.SubtypeId);
                var index = m_env.GetItemDefinitionIndex(ref env);
                // Farmable crops use the indexer, so an index already present has its name
                // overwritten rather than throwing.
                names[index] = env.ToString();
            }
            
            // Entries are listed alphabetically by name, while the keys keep the definition
            // indices, so scrolling follows name order.
            var q = from p in names orderby p.Value select p;
            foreach (var kvp in q)
            {
                m_typesCombo.AddItem(kvp.Key, kvp.Value);
            }
        }
    }
}
