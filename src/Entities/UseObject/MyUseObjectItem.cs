/*
 * Shows a hold-to-pick-up hint for an item entity in the world, built from the item's name and
 * count. The constructor throws on a null owner. If the owner has no inventory item component, it
 * sets Owner to null and returns, leaving the matrix, sync object and name at their defaults. The
 * display name is computed once, at construction. Use does nothing and UseInternal only returns
 * true, so this class only describes the action.
 */
namespace Medieval.Entities.UseObject
{
    using Sandbox.Game.Multiplayer;
    using VRage;
    using VRage.Components;
    using VRage.Definitions.Inventory;
    using VRage.Game.Entity;
    using VRage.Game.Entity.UseObject;
    using VRage.Input;
    using VRage.Logging;
    using VRage.Utils;
    using VRageMath;
    using VRageRender.Import;
    using Medieval.Entities.Cube;
    using Sandbox.Graphics;

    [MyUseObject("item")]
    public class MyUseObjectItem : MyUseObjectBase, IMyMedievalUseObject
    {
        /// <summary>
        /// Built once in the constructor, so a later change to the amount is not reflected.
        /// </summary>
        private string m_displayName;
        public readonly Matrix LocalMatrix;
        private MySyncUseObject m_syncObject;
        private MyInventoryItemComponent m_inventory;

        public MyUseObjectItem(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            // Logs the dummy name, then throws, so callers must supply an owner.
            if (owner == null)
            {
                MyLog.Default.Error("Owner not set on use object item. Dummy name:" + dummyData.Name);
                throw new System.NullReferenceException("Owner not set on use object item. Dummy name:" + dummyData.Name);
            }

            // The inventory item component is required; without it the constructor stops here.
            if(!owner.Components.TryGet(out m_inventory))
            {
                Owner = null;
                return;
            }    

            // Without dummy data, the owner's own local matrix is used, cast to single precision.
            if (dummyData == null)
            {
                MyLog.Default.Error("Dummy data for this use object does not exist!");
                LocalMatrix = (Matrix)owner.PositionComp.LocalMatrix;
            }
            else
            {
                LocalMatrix = dummyData.Matrix;
            }

            m_syncObject = new MySyncUseObject(owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);

            // The item's definition supplies the localized name; a null definition selects the
            // "unknown" text.
            MyInventoryItem item = m_inventory.Item;
            MyInventoryItemDefinition definition = item.GetDefinition();
            
            if (definition != null)
            {
                // An amount of 1 shows the bare name; an amount of 5 gives "Name (5)".
                if (item.Amount == 1)
                {
                    m_displayName = definition.DisplayNameText;
                }
                else
                {
                    m_displayName = string.Format("{0} ({1})", definition.DisplayNameText, item.Amount);
                }
            }
            else
            {
                m_displayName = MyTexts.GetString(MyMedievalTexts.UseObject_DisplayName_Unknown);
            }
        }

        public override MatrixD ActivationMatrix
        {
            get { return LocalMatrix * Owner.WorldMatrix; }
        }

        public override MatrixD WorldMatrix
        {
            get { return Owner.WorldMatrix; }
        }

        MySyncUseObject IMyMedievalUseObject.SyncObject { get { return m_syncObject; } }

        public override bool ShowOverlay
        {
            get
            {
                return true;
            }
        }


        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.Use1;
        }

        public override UseActionEnum GetContinuousAction()
        {
            return UseActionEnum.None;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                return UseActionEnum.Use1;
            }
        }

        public override bool ContinuousUsage
        {
            get { return true; }
        }


        bool IMyMedievalUseObject.UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
        {
            return true;
        }

        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            if (actionEnum == UseActionEnum.Use1)
            {
                // The parameters are the localized "CharacterUse" shortcut and the cached display
                // name.
                return new MyActionDescription
                {
                    Text = MyCommonTexts.NotificationPickupObject_Hold,
                    FormatParams = new object[] {
                        MyKeysToString.GetLocalizedShortcut(MyGameInput.Static,  MyStringHash.GetOrCompute("CharacterUse")),
                        m_displayName
                    }
                };
            }

            // Actions other than Use1 get an empty description.
            return default(MyActionDescription);
        }


        public override bool HandleInput()
        {
            return false;
        }

        public override void OnSelectionLost()
        {
        }


        public override bool PlayIndicatorSound { get { return true; } }
    }
}
