/*
 * Provides a debug screen for the environment regrowth system: toggles and a speed slider bound to
 * static settings, a button that checks the active sector's logical sectors for step and model
 * consistency, and per-frame debug drawing. When local and server state are compared, Draw on a
 * client raises a reliable request every frame carrying the planet entity id and the first logical
 * sector's id. The server fills the shared static m_timings from that sector's growable module and
 * replies only to the sender. The reply replaces m_timings and m_time, and later frames label each
 * item with its server and client step and next update.
 */
using Medieval.GameSystems;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.DebugScreens
{
    [StaticEventOwner]
    [MyDebugScreen("Medieval", "Regrowth")]
    public class MyGuiScreenDebugRegrowth : MyGuiScreenDebugBase
    {
        /// <summary>
        /// Last module time reported by the server. It stays zero until a reply arrives, so the
        /// displayed difference then equals the local seconds.
        /// </summary>
        private static long m_time;
        /// <summary>
        /// Server timings keyed by item index. The server handler clears and refills it before
        /// replying; on the client the reply assigns the received dictionary in place of this
        /// instance.
        /// </summary>
        private static Dictionary<int, MyGrowableEnvironmentStorageModule.Timing> m_timings = new Dictionary<int, MyGrowableEnvironmentStorageModule.Timing>();
        /// <summary>
        /// Local timings for the same logical sector, cleared and refilled on every frame in which
        /// Draw compares them.
        /// </summary>
        private static Dictionary<int, MyGrowableEnvironmentStorageModule.Timing> m_clientTimings = new Dictionary<int, MyGrowableEnvironmentStorageModule.Timing>();

        private MyGuiControlLabel m_timeLabel;
        private bool m_drawSteps;
        private bool m_debugDrawModules;
        

        public MyGuiScreenDebugRegrowth() : base(null, false)
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugRegrowth";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);
            m_currentPosition = -m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            AddShareFocusHint();
            Spacing = 0.01f;
            AddCaption("Regrowth System", new Vector4?(Color.Yellow.ToVector4()), null, 1f);

            // Standard GUI
            AddCheckBox("Enable Regrowth Event", () => MyEnvironmentRegrowthSystem.Enabled, (x) => MyEnvironmentRegrowthSystem.Enabled = x);
            AddLabel("Regrowth Speed Multiplier", Color.White, 0.7f);
            AddSlider("",new MyGuiSliderPropertiesExponential(1,10000,10.0f,false,"{0:N}x"), () => MyEnvironmentRegrowthSystem.GrowthMultiplier, (float x) => MyEnvironmentRegrowthSystem.GrowthMultiplier = x);

            // Debug Draw
            AddLabel("Debug Draw Options:", Color.White, 1f);
            AddCheckBox("Debug Draw Growth Steps", () => m_debugDrawModules, (x) => m_debugDrawModules = x);
            AddCheckBox("Debug Draw Interactable Entities", () => MyDebugDrawSettings.DEBUG_DRAW_REGROWTH_INTERACTABLE_ENTITIES, (x) => MyDebugDrawSettings.DEBUG_DRAW_REGROWTH_INTERACTABLE_ENTITIES = x);
            AddCheckBox("Compare Local and Server", () => m_drawSteps, (x) => m_drawSteps = x);
            AddButton("Check Current Sector", (x) => TestSector());
            // The label reference is kept so that Draw can rewrite its text every frame.
            m_timeLabel = AddLabel("Time Difference", Color.White, 1f);
        }



        public override bool Draw()
        {
            if (MySession.Static != null)
            {
                // Client/Server, Module debugging
                if (m_debugDrawModules)
                {
                    MyEnvironmentRegrowthSystem system = MySession.Static.Components.Get<MyEnvironmentRegrowthSystem>();
                    if (system != null)
                    {
                        float textSize = 0.4f;
                        StringBuilder sb = new StringBuilder();
                        // Lists every module in ModulesForUpdate at the top-left of the screen,
                        // one per line, using each module's ToString.
                        var list = system.ModulesForUpdate;
                        sb.AppendFormat("Total Modules: {0}\n", list.Count);
                        for (int i = 0; i < list.Count; i++)
                            sb.AppendFormat(" {0}\n", list[i]);
                        MyRenderProxy.DebugDrawText2D(new Vector2(0, 0), sb.ToString(), Color.White, textSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
                    }
                }

                // Server time display
                long sec = MyEnvironmentRegrowthSystem.GameSeconds;
                // The difference is local game seconds minus the last value received from the
                // server.
                m_timeLabel.Text = string.Format("Local Seconds: {0}\nSever Seconds: {1}\nDifference: {2}", sec, m_time, sec-m_time);
                MyEnvironmentStorage logical = null;
                // Client/Server, Step displaying 
                var sector = MyPlanetEnvironmentSessionComponent.ActiveSector;
                if (sector?.DataView != null)
                {
                    // Only the first logical sector is compared with the server, whereas
                    // TestSector walks all of them.
                    logical = sector.DataView.LogicalSectors[0];
                    if (m_drawSteps && logical != null)
                    {
                        // Clients request fresh server timings every frame while this option is
                        // on. Because the answer arrives later, the drawn server values trail the
                        // client values by at least one round trip.
                        if (!Sync.IsServer)
                            MyMultiplayer.RaiseStaticEvent(x => OnResquestServerTimings, ((MyPlanetEnvironmentComponent)sector.Owner).Entity.EntityId, logical.Id);

                        m_clientTimings.Clear();
                        var m = logical.GetModule<MyGrowableEnvironmentStorageModule>();
                        if (m != null)
                        {
                            // Fills the client timings and writes the module time into sec,
                            // overwriting the local seconds only after the label has already been
                            // formatted.
                            m.GetGrowthState(m_clientTimings, out sec);
                            var l = logical.Items;
                            StringBuilder sb = new StringBuilder();
                            var cameraPos = MySector.ActiveCamera.GetPosition();
                            for (int i = 0; i < l.Count; i++)
                            {
                                // Only items with a client timing get a label. The server line
                                // appears only when the last reply holds the same index.
                                if(m_clientTimings.TryGetValue(i,out var clientTiming))
                                {
                                    sb.Clear();
                                    var def = logical.Owner.GetItemDefinitionFromIndex(l[i].DefinitionIndex);
                                    sb.AppendFormat("{0} {1} : {2}\n", def.HasValue ? def.Value.Type.Name.String : "no def", i, def.HasValue ? def.Value.Subtype.ToString() : "");
                                    if (m_timings.TryGetValue(i, out var timing))
                                    {
                                        sb.AppendFormat("Server: step{0} nextUpdate{1}\n", timing.Step,timing.NextUpdate);
                                    }
                                    sb.AppendFormat("Client: step{0} nextUpdate{1}\n", clientTiming.Step,clientTiming.NextUpdate);

                                    // Anchors the text 2 units along the item's rotated up axis,
                                    // shifted by the logical sector's relative position.
                                    var pos = l[i].Position + logical.RelativePos + Vector3D.Transform(new Vector3D(0, 2, 0), l[i].Rotation);
                                    // For example, at 10 m the scale is 5/10 = 0.5, at 2 m 2.5 is
                                    // clamped to 1, and at 100 m 0.05 is raised to 0.1. The scale
                                    // sets both text size and alpha, so distant labels are smaller
                                    // and fainter.
                                    var scale = (float)MathHelper.Clamp(5/ Vector3D.Distance(ref cameraPos, ref pos),0.1f,1f);
                                    MyRenderProxy.DebugDrawText3D(pos, sb.ToString(), new Color(Color.Orange, scale), scale, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
                                }
                            }
                        }
                    }
                }
            }
            return base.Draw();
        }

        private void TestSector()
        {
            // Verify steps match last growth stage
            var sector = MyPlanetEnvironmentSessionComponent.ActiveSector;
            if (sector != null && sector.DataView != null)
            {
                var dataView = sector.DataView;
                for (int i = 0; i < dataView.LogicalSectors.Count; i++)
                {
                    // A sector without a growable module yields null, which is not false, so it
                    // passes. The first failing sector shows the message and stops the scan.
                    // Nothing is shown when there is no active sector or data view.
                    if (dataView.LogicalSectors[i].GetModule<MyGrowableEnvironmentStorageModule>()?.VerifyModelConsistency() == false)
                    {
                        MyMessageBox.Show("Sector's steps don't match models.", "Sector test");
                        return;
                    }
                }
                MyMessageBox.Show("Sector is good ;).", "Sector test");
            }
        }
        #region Network

        [Event(null), Reliable, Server]
        public static void OnResquestServerTimings(long planetId, long logical)
        {
            // The sender is captured up front so the reply goes only to the client that asked.
            EndpointId msgSender = MyEventContext.Current.Sender;
            if (!MyEntities.TryGetEntityById(planetId, out MyPlanet planet)) return;
            // If the planet, the logical sector or the module is missing, the handler returns
            // without a reply, and the client keeps drawing its previous server timings.
            MyEnvironmentStorage storage = planet.Components.Get<MyPlanetEnvironmentComponent>().GetLogicalSector(logical);
            if (storage == null) return;
            // m_timings is a single static dictionary reused for every request, so each request
            // overwrites the previous one's contents.
            m_timings.Clear();

            // collect growth stage
            var module = storage.GetModule<MyGrowableEnvironmentStorageModule>();
            if (module == null) return;
            module.GetGrowthState(m_timings, out var time);
            // Sends the filled timings and the module time back to the requesting endpoint.
            MyMultiplayer.RaiseStaticEvent(s => OnReplyServerTimings, m_timings, time, msgSender);
        }

        [Event(null), Reliable, Client]
        private static void OnReplyServerTimings(Dictionary<int, MyGrowableEnvironmentStorageModule.Timing> data, long time)
        {
            // Both values are replaced together, and Draw reads them on the following frames.
            m_time = time;
            m_timings = data;
        }

        #endregion

    }
}
