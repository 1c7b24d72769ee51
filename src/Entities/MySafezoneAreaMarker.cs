/*
 * Defines an area marker entity that can be seen and used only in creative mode. Init (used when
 * the entity is loaded from an object builder) and the definition constructor both run
 * InitInternal, which sets render visibility, sets up the dummy and registers a HUD location
 * marker. Using the marker opens a Yes/No confirmation, and only a Yes answer closes the entity.
 * The use-action queries all return nothing outside creative mode, so players in other modes
 * cannot interact with it.
 */
using System;
using System.Text;
using Sandbox.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.HudViewers;
using Sandbox.Game.World;
using Sandbox.Graphics;
using VRage;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.ModAPI;
using VRage.Network;
using VRage.Utils;
using VRage.ObjectBuilders;
using Medieval.ObjectBuilders;

namespace Medieval.Entities
{
    [MyEntityType(typeof(MyObjectBuilder_SafezoneAreaMarker), true)]
    public class MySafezoneAreaMarker : MyAreaMarker, IMyEventProxy
    {
        /// <summary>
        /// Localized text and caption for the confirmation box that Use shows.
        /// </summary>
        MyStringId m_dialogText = MyMedievalTexts.Text_SafezoneRemovalConfirmation;
        MyStringId m_dialogCaption = MyMedievalTexts.Text_SafezoneRemovalCaption;

        /// <summary>
        /// Sets only the visible flag; InitInternal runs later, when Init is called with an object
        /// builder.
        /// </summary>
        public MySafezoneAreaMarker() : base()
        {
            Flags |= VRage.Scene.EntityFlags.Visible;
        }

        /// <summary>
        /// Runs InitInternal itself, so this path sets up the dummy and HUD marker without going
        /// through Init.
        /// </summary>
        public MySafezoneAreaMarker(MyPositionAndOrientation positionAndOrientation, MyAreaMarkerDefinition definition) : base(positionAndOrientation, definition)
        {
            Flags |= VRage.Scene.EntityFlags.Visible;
            InitInternal();
        }

        public override void Init(MyObjectBuilder_EntityBase objectBuilder)
        {
            base.Init(objectBuilder);
            InitInternal();
        }

        private void InitInternal()
        {
            // Read once at initialization, so switching creative mode later does not change render
            // visibility, while the HUD marker's ShouldDraw re-checks the mode each time.
            Render.Visible = MySession.Static.CreativeMode;
            InitDummy();

            AddHudMarker();
        }

        public override void AddHudMarker()
        {
            // Shows the definition's display name and the distance out to 200 units; the marker
            // does not need a clear line of sight.
            MyHud.LocationMarkers.RegisterMarker(this, new MyHudEntityParams()
            {
                FlagsEnum = MyHudIndicatorFlagsEnum.SHOW_TEXT | MyHudIndicatorFlagsEnum.SHOW_DISTANCE,
                Text = new StringBuilder(m_definition.DisplayNameText),
                MaxDistance = 200f,
                MustBeDirectlyVisible = false,
                ShouldDraw = () => { return MySession.Static.CreativeMode; }
            });
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                // None outside creative mode, so the marker offers no use action there.
                return MySession.Static.CreativeMode ? UseActionEnum.DetailedInfo : UseActionEnum.None;
            }
        }

        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            if (MySession.Static.CreativeMode)
            {
                // The second button is the default; the callback closes the entity only for a Yes
                // result.
                MyMessageBox.Show(m_dialogText, m_dialogCaption, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button2,
                result =>
                {
                    if (result == MyDialogResult.Yes)
                    {
                        Close();
                    }
                });
            }
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            // An empty description outside creative mode means no interaction hint is shown.
            if (!MySession.Static.CreativeMode)
                return new MyActionDescription();

            return new MyActionDescription()
            {
                Text = MyMedievalTexts.InteractionHint_SafezoneAreaMarker,
                FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false), m_definition.DisplayNameText }
            };
        }

        public override UseActionEnum GetPrimaryAction()
        {
            // Matches SupportedActions, so the primary action is available only in creative mode.
            return MySession.Static.CreativeMode ? UseActionEnum.DetailedInfo : UseActionEnum.None;
        }

        public override UseActionEnum GetContinuousAction()
        {
            return UseActionEnum.None;
        }
    }
}
