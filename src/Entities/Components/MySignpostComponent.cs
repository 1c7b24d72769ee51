/*
 * Draws a signpost's text and item icon into two generated textures, one for color and one for the
 * alpha mask, and applies them to a model material while keeping the text, icon and font in step
 * across multiplayer. The public properties go through setters. A client sends a server event, and
 * the server checks area build permission, stores the value and broadcasts a client event. Every
 * change schedules a redraw on a worker thread, using a snapshot of the current state. A dirty
 * flag allows one queued job at a time, and the completion callback schedules another if the state
 * changed meanwhile. The textures are created when the component enters the scene and unloaded
 * when it leaves, and dedicated servers skip all drawing.
 */
using System;
using System.Text;
using Medieval.Constants;
using Medieval.Definitions.Components;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.Definitions.GUI;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Serialization;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using VRage.ParallelWorkers;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_SignpostComponent))]
    [MyDependency(typeof(MyRenderComponentBase))]
    [MyDependency(typeof(MyBlockComponent))]
    [ReplicatedComponent]
    public class MySignpostComponent : MyMultiComponent, IMyEventProxy, IMyEventOwner
    {
        /// <summary>
        /// Snapshot of the state taken when a redraw is scheduled. The worker draws from this
        /// consistent set, and the completion callback compares it with the live fields to see
        /// whether a newer state still needs drawing.
        /// </summary>
        private class UpdateRenderTextureWorkData
        {
            public string Text { get; set; }
            public MyDefinitionId? IconDefinition { get; set; }
            public MyFontStyle Font { get; set; }
        }

        private MySignpostComponentDefinition m_definition;

        /// <summary>
        /// Can be null. In that case the render object id comes from the entity's own render
        /// component instead of the grid's per-block id.
        /// </summary>
        [Automatic]
        private readonly MyBlockComponent m_blockComponent;

        private MyFontStyle m_font;
        /// <summary>
        /// Null means no icon is drawn.
        /// </summary>
        private MyDefinitionId? m_displayedItem;
        private string m_text;

        /// <summary>
        /// Taken from the definition in Init. It sets the pixel size of both generated textures.
        /// </summary>
        private Vector2 m_textureSize;
        private string m_targetMaterial;
        /// <summary>
        /// Texture names are set only in OnAddedToScene on non-dedicated sessions. They stay null
        /// on a dedicated server.
        /// </summary>
        private string m_textureColor;
        private string m_textureAlphaMask;

        /// <summary>
        /// True from the moment a redraw job is queued until its completion callback runs. While it
        /// is set, ScheduleForUpdateRenderTexture returns at once.
        /// </summary>
        private bool m_isDirty;

        /// <summary>
        /// On a client, setting this only sends a request, so reading it straight afterwards still
        /// returns the old text until the server's broadcast arrives. On a server without
        /// permission, nothing changes.
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                SetText(value);
            }
        }

        public MyDefinitionId? DisplayedItem
        {
            get
            {
                return m_displayedItem;
            }
            set
            {
                SetIcons(value);
            }
        }

        public MyFontStyle Font
        {
            get
            {
                return m_font;
            }
            set
            {
                SetFont(value);
            }
        }

        public override string DebugName
        {
            get
            {
                return "Signpost";
            }
        }

        /// <summary>
        /// The default font set here is replaced by Deserialize when saved data is loaded. If the
        /// definition is not a signpost definition, the method returns early and every field keeps
        /// its default.
        /// </summary>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            m_definition = definition as MySignpostComponentDefinition;

            if (m_definition == null)
                return;

            m_textureSize = m_definition.Material.Size;
            m_targetMaterial = m_definition.Material.Target;

            m_font = new MyFontStyle(MyStringHash.GetOrCompute("VollkornMedium"), 2.0f, Color.AntiqueWhite, MyFontType.Outline);
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Dedicated servers never render, so no textures are created for them.
            if(MySession.Static.IsDedicated)
                return;

            // Generate guid
            string filenameHash = Guid.NewGuid().ToString();

            m_textureColor = string.Format("Signpost_{0}_cm", filenameHash);
            MyRenderProxy.CreateGeneratedTexture(m_textureColor, (int)m_textureSize.X, (int)m_textureSize.Y, MyGeneratedTextureType.RT_Color, 1);
            m_textureAlphaMask = string.Format("Signpost_{0}_am", filenameHash);
            MyRenderProxy.CreateGeneratedTexture(m_textureAlphaMask, (int)m_textureSize.X, (int)m_textureSize.Y, MyGeneratedTextureType.RT_AlphaMask, 1);

            uint renderObjectId;

            if(m_blockComponent != null)
            {
                // A block on a grid has no render object of its own, so the grid's render
                // component is asked for the block's id.
                renderObjectId = m_blockComponent.GridData.Entity.Get<MyRenderComponentGrid>().GetBlockRenderObjectID(m_blockComponent.Block);
            }
            else
            {
                renderObjectId = Entity.Render.GetRenderObjectID();
            }

            MyRenderProxy.UpdateModelProperties(renderObjectId,
                0, -1,
                m_targetMaterial, null, null, 1);

            // Draws whatever state was restored or set before the component entered the scene.
            ScheduleForUpdateRenderTexture();
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            // Cleared before the dedicated check so that a job already queued sees m_isDirty false
            // and skips drawing into textures that are about to be unloaded.
            m_isDirty = false;

            if(MySession.Static.IsDedicated)
                return;

            MyRenderProxy.UnloadTexture(m_textureColor);
            MyRenderProxy.UnloadTexture(m_textureAlphaMask);
        }

        public override bool IsSerialized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only the font color and size are saved, never the face or type. The alpha is forced to
        /// 255. With no font, the fallback is white at size 1.
        /// </summary>
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_SignpostComponent ob = base.Serialize(copy) as MyObjectBuilder_SignpostComponent;

            if(ob != null)
            {
                ob.Text = new MyObjectBuilder_SignpostComponent.SignpostText()
                {
                    Color = m_font == null ? "#FFFFFF" : new ColorDefinitionRGBA(m_font.Color.R, m_font.Color.G, m_font.Color.B, 255).Hex,
                    Size = m_font == null ? 1.0f : m_font.Size,
                    Value = m_text
                };

                ob.DisplayedItem = m_displayedItem;
            }

            return ob;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            MyObjectBuilder_SignpostComponent ob = builder as MyObjectBuilder_SignpostComponent;

            if(ob == null)
                return;

            // The color is parsed back from the saved hex string. The face and type are always
            // restored as VollkornMedium Outline.
            ColorDefinitionRGBA color = new ColorDefinitionRGBA(ob.Text.Color);

            m_font = new MyFontStyle(MyStringHash.GetOrCompute("VollkornMedium"), ob.Text.Size, (Color)color, MyFontType.Outline);

            m_displayedItem = ob.DisplayedItem;

            m_text = ob.Text.Value;
        }

        [Event, Reliable, Server]
        private void SetFont_Server(int font, float size, uint color, MyFontType type)
        {
            // The sender's id is turned into a player identity, so that the permission check uses
            // the requester's rights and not the server's.
            ulong IDSender = MyEventContext.Current.Sender.Value;
            MyPlayer.PlayerId id = new MyPlayer.PlayerId(IDSender);
            long entityIdOfPlayer = MyPlayers.Static.GetPlayer(id).Identity.Id;

            // check for permission to actually do this
            if(!HasPermission(entityIdOfPlayer))
                return;

            // Only this client-request path rejects NaN, infinite, zero or negative sizes.
            if(float.IsNaN(size) || float.IsInfinity(size) || size <= 0)
                return;

            // The font hash travels as an int and the color as a packed uint, and both are rebuilt
            // here on the receiving side.
            m_font = new MyFontStyle(MyStringHash.TryGet(font), size, new Color() { PackedValue = color }, type);

            // Broadcast first so that clients receive the new font, then redraw locally.
            // UpdateRenderTexture itself returns on a dedicated server.
            MyMultiplayer.RaiseEvent(this, x => x.SetFont_Client, font, size, color, type);
            ScheduleForUpdateRenderTexture();
        }

        [Event, Reliable, Broadcast]
        private void SetFont_Client(int font, float size, uint color, MyFontType type)
        {
            m_font = new MyFontStyle(MyStringHash.TryGet(font), size, new Color() { PackedValue = color }, type);

            ScheduleForUpdateRenderTexture();
        }

        [Event, Reliable, Server]
        private void SetText_Server(string text)
        {
            ulong IDSender = MyEventContext.Current.Sender.Value;
            MyPlayer.PlayerId id = new MyPlayer.PlayerId(IDSender);
            long entityIdOfPlayer = MyPlayers.Static.GetPlayer(id).Identity.Id;
            
            // check for permission to actually do this
            if(!HasPermission(entityIdOfPlayer))
                return;

            m_text = text;

            MyMultiplayer.RaiseEvent(this, x => x.SetText_Client, text);
            ScheduleForUpdateRenderTexture();
        }

        [Event, Reliable, Broadcast]
        private void SetText_Client(string text)
        {
            m_text = text;
            
            ScheduleForUpdateRenderTexture();
        }

        [Event, Reliable, Server]
        private void SetIcons_Server(SerializableDefinitionId? visualDefinition)
        {
            ulong IDSender = MyEventContext.Current.Sender.Value;
            MyPlayer.PlayerId id = new MyPlayer.PlayerId(IDSender);
            long entityIdOfPlayer = MyPlayers.Static.GetPlayer(id).Identity.Id;

            // check for permission to actually do this
            if(!HasPermission(entityIdOfPlayer))
                return;

            m_displayedItem = visualDefinition;
            MyMultiplayer.RaiseEvent(this, x => x.SetIcons_Client, visualDefinition);
            ScheduleForUpdateRenderTexture();
        }

        [Event, Reliable, Broadcast]
        private void SetIcons_Client(SerializableDefinitionId? visualDefinition)
        {
            m_displayedItem = visualDefinition;
            ScheduleForUpdateRenderTexture();
        }

        /// <summary>
        /// A client only sends the request and does not change its own state. A server or host
        /// checks the local identity, applies the change by calling the client handler directly,
        /// then broadcasts it to everyone else.
        /// </summary>
        private void SetFont(MyFontStyle font)
        {
            if(!Sync.IsServer)
            {
                MyMultiplayer.RaiseEvent(this, x => x.SetFont_Server, (int)font.Font, font.Size, font.Color.PackedValue, font.Type);
            }
            else
            {
                if(!HasPermission(MySession.Static.LocalIdentityId))
                    return;

                SetFont_Client((int)font.Font, font.Size, font.Color.PackedValue, font.Type);                
                MyMultiplayer.RaiseEvent(this, x => x.SetFont_Client, (int)font.Font, font.Size, font.Color.PackedValue, font.Type);
            }
        }

        private void SetText(string text)
        {
            if(!Sync.IsServer)
            {
                MyMultiplayer.RaiseEvent(this, x => x.SetText_Server, text);
            }
            else
            {
                if(!HasPermission(MySession.Static.LocalIdentityId))
                    return;

                SetText_Client(text);
                MyMultiplayer.RaiseEvent(this, x => x.SetText_Client, text);
            }
        }

        private void SetIcons(MyDefinitionId? definitionId)
        {
            if(!Sync.IsServer)
            {
                MyMultiplayer.RaiseEvent(this, x => x.SetIcons_Server, (SerializableDefinitionId?)definitionId);
            }
            else
            {
                if(!HasPermission(MySession.Static.LocalIdentityId))
                    return;

                SetIcons_Client(definitionId);
                MyMultiplayer.RaiseEvent(this, x => x.SetIcons_Client, (SerializableDefinitionId?)definitionId);                
            }
        }

        /// <summary>
        /// Coalesces bursts of changes. For example, if the text is set to A and then B while a job
        /// is pending, the second call returns here. When the A job finishes, its callback sees
        /// that A differs from B and schedules again.
        /// </summary>
        private void ScheduleForUpdateRenderTexture()
        {

            if(m_isDirty)
                return;

            m_isDirty = true;

            UpdateRenderTextureWorkData work_data = new UpdateRenderTextureWorkData();
            work_data.Text = m_text;
            work_data.IconDefinition = m_displayedItem;
            work_data.Font = m_font;

            // UpdateRenderTexture runs on a worker with the snapshot, and OnRenderTextureUpdated
            // runs when it finishes.
            Workers.Do(work_data, UpdateRenderTexture,
                OnRenderTextureUpdated);
        }


        private void UpdateRenderTexture(UpdateRenderTextureWorkData data)
        {
            // Skips drawing if OnRemovedFromScene cleared the flag after this job was queued.
            if ( !m_isDirty  || MySession.Static.IsDedicated)
                return;

            if(Entity == null || MySession.Static.IsDedicated)
                return;

            uint renderObjectId;

            if(m_blockComponent != null)
            {
                renderObjectId = m_blockComponent.GridData.Entity.Get<MyRenderComponentGrid>().GetBlockRenderObjectID(m_blockComponent.Block);
            }
            else
            {
                renderObjectId = Entity.Render.GetRenderObjectID();
            }

            // The code treats uint.MaxValue as having no render object yet and draws nothing. The
            // dirty flag is still cleared by the completion callback.
            if(renderObjectId == uint.MaxValue)
                return;

            string[] icons = null;
            if(data.IconDefinition != null)
            {
                // The item is looked up first as an inventory item definition. If none is found, a
                // block item definition is fetched or created for the same id.
                MyInventoryItemDefinition definition = MyDefinitionManager.Get<MyInventoryItemDefinition>(data.IconDefinition.Value);

                if(definition != null)
                    icons = definition.Icons;
                else
                {
                    definition = MyInventoryBlockItem.GetOrCreateDefinition(data.IconDefinition.Value);

                    if(definition != null)
                        icons = definition.Icons;
                }
            }

            // Every icon in the array is drawn into the same rectangle in order, so later icons
            // layer over earlier ones. Each is drawn into both textures so that the alpha mask
            // matches the color.
            if(m_definition.Icon != null && icons != null && icons.Length > 0)
            {
                // Draw icons
                RectangleF icon = new RectangleF(m_definition.Icon.Value.Position, m_definition.Icon.Value.Size);
                Rectangle? rect = null;

                foreach(string iconName in icons)
                {
                    MyRenderProxy.DrawSprite(iconName, ref icon, true, ref rect, Color.White, 0,
                        Vector2.UnitX, ref Vector2.Zero, SpriteEffects.None, 0,
                        true, m_textureColor, SpriteBatchMode.Standard);

                    MyRenderProxy.DrawSprite(iconName, ref icon, true, ref rect, Color.White, 0,
                        Vector2.UnitX, ref Vector2.Zero, SpriteEffects.None, 0,
                        true, m_textureAlphaMask, SpriteBatchMode.AlphaMask);
                }
            }

            if(m_definition.Text != null && !String.IsNullOrEmpty(data.Text))
            {
                // Draw text
                StringBuilder builder = new StringBuilder(data.Text);
                // The wrap width is the text area's width as a fraction of the optimal GUI width,
                // which is the unit that Autowrap works in.
                float scale = m_definition.Text.Value.Size.X / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
                builder.Autowrap(scale, data.Font.Font, data.Font.Size);

                float paddingTop, paddingBottom;
                MyFontHelper.GetPadding(data.Font.Font, data.Font.Size, out paddingTop, out paddingBottom);

                float safeScreenScale = MyGuiManager.GetSafeScreenScale();
                Vector2 textSize = Vector2.Zero;
                Vector2 maxSize = m_definition.Text.Value.Size;

                // Measures the wrapped text, removes the font padding, narrows the width by 10%
                // and converts the size into the definition's units. While the text is taller than
                // the area, the last line is dropped, from the final newline to the end, and
                // trailing whitespace is trimmed. For example, three lines where only two fit lose
                // the third line on the first pass, and the second pass fits. A single line that
                // is still too tall ends the loop and is drawn anyway.
                do
                {
                    textSize = MyFontHelper.MeasureString(data.Font, builder);
                    textSize.Y -= (paddingTop + paddingBottom) / safeScreenScale;

                    textSize.X *= .9f;
                    textSize *= MyGuiConstants.GUI_OPTIMAL_SIZE;

                    if(textSize.Y > maxSize.Y)
                    {
                        String s = builder.ToString();
                        int lastIndex = s.LastIndexOf("\n");
                        if(lastIndex < 0)
                            break;
                        var n = s.Length - lastIndex;
                        builder.Remove(lastIndex, n);
                        builder.TrimTrailingWhitespace();
                    }

                }
                while(textSize.Y > maxSize.Y);

                // Centers the text in the area. The offset turns negative on any axis where the
                // measured text is larger than the area.
                var offset = (m_definition.Text.Value.Size - textSize) / 2f;
                var txt = builder.ToString();

                MyRenderProxy.DrawString(data.Font.Font, m_definition.Text.Value.Position + (offset), data.Font.Color,
                    txt, data.Font.Size, m_definition.Text.Value.Size.X, m_textureColor, SpriteBatchMode.Standard);

                MyRenderProxy.DrawString(data.Font.Font, m_definition.Text.Value.Position + (offset), data.Font.Color,
                    txt, data.Font.Size, m_definition.Text.Value.Size.X, m_textureAlphaMask, SpriteBatchMode.AlphaMask);

            }

            // Color is applied as the material's emissive texture, and the mask goes into its
            // alpha/smoothness slot.
            MyRenderProxy.RenderOffscreenTextureToMaterial(renderObjectId, m_targetMaterial, m_textureColor, null, MyTextureType.Emissive);
            MyRenderProxy.RenderOffscreenTextureToMaterial(renderObjectId, m_targetMaterial, m_textureAlphaMask, null, MyTextureType.AlphaSmoothness);
        }

        /// <summary>
        /// Clears the flag, then compares the snapshot with the live text, item, font size and
        /// color. Any difference starts another redraw, so the texture ends up showing the latest
        /// state.
        /// </summary>
        private void OnRenderTextureUpdated(UpdateRenderTextureWorkData data)
        {
            m_isDirty = false;
            
            if(data.Text != m_text || data.IconDefinition != m_displayedItem ||
                data.Font.Size != m_font.Size || data.Font.Color != m_font.Color)
            {
                ScheduleForUpdateRenderTexture();
            }
        }

        /// <summary>
        /// Returns false when there is no entity or position. Otherwise it returns true when there
        /// is no area permission system, when the identity has Build permission at the signpost's
        /// position, or in creative mode.
        /// </summary>
        public bool HasPermission(long identityId)
        {
            if(Entity == null || Entity.PositionComp == null)
                return false;

            var position = Entity.PositionComp.GetPosition();

            return MyAreaPermissionSystem.Static == null ||
            MyAreaPermissionSystem.Static.HasPermission(identityId, position, MyPermissionsConstants.Build) ||
            MySession.Static.CreativeMode;
        }
    }
}
