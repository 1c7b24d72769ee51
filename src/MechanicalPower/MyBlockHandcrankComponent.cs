/*
 * Makes a block a mechanical power source that gives full output only while a player keeps using
 * it. Each Use marks the crank as turned, and the first Use registers a fixed-update check. That
 * check clears the mark once per tick, and after a tick with no fresh Use it drops power to zero
 * and unregisters itself. Power changes reach the mechanical group through Group.Recalculate, and
 * moving the block only re-evaluates the same mark.
 */
using Medieval.Definitions.MechanicalPower;
using Medieval.Entities.UseObject;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components.MechanicalPower;
using Medieval.ObjectBuilders.Definitions.MechanicalPower;
using System.Xml.Serialization;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Session;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRageMath;
using VRage.Input;
using Sandbox.Graphics;
using Havok;
using ObjectBuilders.Definitions.GUI;
using ObjectBuilders.GUI;
using VRage.Utils;
using VRage.Network;
using Sandbox.Game.Entities;
using VRage.Library.Utils;

namespace Medieval.MechanicalPower
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_BlockHandcrankComponent : MyObjectBuilder_MechanicalSourceComponent
    {
    }


    [MyComponent(typeof(MyObjectBuilder_BlockHandcrankComponent))]
    public class MyBlockHandcrankComponent : MyMechanicalSourceComponent, IMyGenericUseObjectInterface
    {
        private MyBlockHandcrankComponentDefinition m_definition = null;

        /// <summary>
        /// Tri-state use flag: null means no check is registered, true means Use was called since
        /// the last check, and false means one check has passed without a new Use.
        /// </summary>
        private bool? m_isUsed = null;

        public override string DebugName => "Mechanical Handcrank";

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // Stays null when the definition is of another type, and then CalculatePowerOutput
            // leaves Power at zero.
            m_definition = definition as MyBlockHandcrankComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            Entity.PositionComp.OnPositionChanged += OnPosChanged;
            CalculatePowerOutput();
        }

        void OnPosChanged(MyPositionComponentBase positionComp)
        {
            CalculatePowerOutput();
        }

        /// <summary>
        /// Sets Power to either zero or MaxPowerOutput from the use flag, and asks the group to
        /// recalculate only when the value changed, so a Use on every tick does not recompute the
        /// network each time.
        /// </summary>
        void CalculatePowerOutput()
        {
            var oldPower = Power;
            Power = 0;

            if (m_definition == null)
            { return; }

            if (m_isUsed == null || m_isUsed == false)
            {
                Power = 0;

                if (oldPower != this.Power)
                {
                    if (this.Group != null)
                        this.Group.Recalculate();
                }

                return; // Handcrank is not being used.
            }

            Power = m_definition.MaxPowerOutput;

            if (oldPower != this.Power)
            {
                if (this.Group != null)
                    this.Group.Recalculate();
            }
        }

        public UseActionEnum SupportedActions => UseActionEnum.Manipulate;
        public UseActionEnum PrimaryAction => UseActionEnum.Manipulate;
        public UseActionEnum SecondaryAction => UseActionEnum.Manipulate;
        public bool ContinuousUsage => true;

        public MyActionDescription GetActionInfo(string dummyName, UseActionEnum actionEnum)
        {
            var localizedShortcut = MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false);
            var actionDescription = new MyActionDescription();
            actionDescription.Text = MyMedievalTexts.CraftingScreen_PowerProvider_Manual_Continuous;
            actionDescription.FormatParams = new object[] { localizedShortcut };
            actionDescription.IsTextControlHint = false;
            actionDescription.IsPrimary = false;
            actionDescription.Icon = string.Empty;

            return actionDescription;
        }

        public void Use(string dummyName, UseActionEnum actionEnum, MyEntity user)
        {
            // Only the first Use after the crank came to rest registers the check; while the flag
            // is true or false the check is already running.
            if (m_isUsed == null)
            {
                AddFixedUpdate(PerformCrankTest);
            }

            m_isUsed = true;
            CalculatePowerOutput();
        }

        [FixedUpdate(false)]
        private void PerformCrankTest()
        {
            // Consumes the pending use: power stays on for this tick, and the next tick turns it
            // off unless Use sets the flag back to true first.
            if (m_isUsed != null && m_isUsed == true)
            {
                m_isUsed = false;
                return;
            }

            // No Use since the last tick, so reset to null so the next Use registers again, then
            // drop power and stop ticking.
            m_isUsed = null;
            CalculatePowerOutput();
            RemoveFixedUpdate(PerformCrankTest);
        }
    }
}
