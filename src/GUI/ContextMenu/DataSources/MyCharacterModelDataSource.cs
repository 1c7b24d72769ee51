/*
 * Lists the public, playable character models from the character list definitions for a context
 * menu listbox. Selecting another entry switches the user's controlled character to that model.
 * The list is rebuilt on every GetItems call, which also records the position of the entity's
 * current model; selection reads and writes go through m_index. A model change shows a progress
 * screen and schedules a polling update that closes the screen once the entity's morphing callback
 * reports completion. ResetModel returns to the model the entity had when the data source was
 * made.
 */
using System.Collections.Generic;
using System.Text;
using Sandbox.Definitions;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Definitions.Components.Entity;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Utils;
using VRage.Engine;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyCharacterModelDataSource : IMyListboxDataSource, IMyContextMenuDataSource
    {
        public delegate void CharacterModelChangedDelegate(MyEntity character, MyDefinitionId model);

        /// <summary>
        /// Type id paired with each display name that GetItems returns.
        /// </summary>
        private static readonly MyStringId m_modelTypeId = MyStringId.GetOrCompute("Model");

        /// <summary>
        /// Model the entity had at construction, or the default id if it had none; ResetModel goes
        /// back to it.
        /// </summary>
        private readonly MyDefinitionId m_originalModel;

        /// <summary>
        /// Pairs of definition id and display name, in the same order as the items GetItems
        /// returns.
        /// </summary>
        private readonly List<MyTuple<MyDefinitionId, string>> m_availableModels;

        private MyIdentity m_user;

        /// <summary>
        /// Position of the entity's current model as found at the latest ReloadModels; it is left
        /// unchanged if that model is not in the list.
        /// </summary>
        private int m_originalIndex;

        private int m_index;

        private MyProgressScreen m_progressScreen;

        /// <summary>
        /// Set to false before each ChangeCharacter call and back to true by its callback;
        /// TimedUpdate polls it.
        /// </summary>
        private bool m_morphingFinished = true;

        private StringBuilder m_changeModelText = new StringBuilder();

        public static event CharacterModelChangedDelegate OnCharacterModelChanged = delegate { };

        public MyCharacterModelDataSource(MyIdentity user)
        {
            m_availableModels = new List<MyTuple<MyDefinitionId, string>>();

            m_user = user;
            m_originalModel = m_user.ControlledEntity.DefinitionId ?? default(MyDefinitionId);
        }

        public void GetItems(List<MyTuple<MyStringId, string>> output)
        {
            // Rebuilding first keeps the list and m_index in step with the current definitions and
            // the entity's current model.
            ReloadModels();
            for (int i = 0; i < m_availableModels.Count; i++)
            {
                output.Add(new MyTuple<MyStringId, string>(m_modelTypeId, m_availableModels[i].Item2));
            }
        }

        public void GetItemSelection(List<bool> output)
        {
            for (int i = 0; i < m_availableModels.Count; i++)
            {
                output.Add(i == m_index);
            }
        }

        public void SetItemSelection(List<bool> input)
        {
            // Only the first checked entry counts. Checking the current entry again changes
            // nothing, and an empty or all-false input leaves the model as it is.
            for (int i = 0; i < input.Count; i++)
            {
                if (!input[i])
                {
                    continue;
                }

                if (i == m_index)
                {
                    break;
                }

                m_index = i;
                ChangeCharacterModel(m_availableModels[i].Item1);
                break;
            }
        }


        public void Close()
        {
            m_user = null;
        }

        public void ResetModel()
        {
            // Morphs back to the constructor's model and restores the index remembered from the
            // latest reload.
            ChangeCharacterModel(m_originalModel);
            m_index = m_originalIndex;
        }

        private void ChangeCharacterModel(MyDefinitionId model)
        {
            // Only one progress screen exists at a time, so a change made while one is still
            // showing reuses it and its scheduled update.
            if (m_progressScreen == null)
            {
                string modelName = GetModelName(model);
                m_changeModelText.Clear();
                string text = MyTexts.GetString(MyMedievalTexts.WardrobeChangeModel_Text);
                m_changeModelText.AppendFormat(text, modelName);

                m_progressScreen = MyProgressScreen.Create(m_changeModelText.ToString());
                MySession.Static.GameUpdateScheduler.AddScheduledUpdate(TimedUpdate, 1000);
                MyScreenManager.AddScreen(m_progressScreen);
            }

            // Must be cleared before ChangeCharacter, because a callback that fired during that
            // call would otherwise be overwritten and the screen would never close.
            m_morphingFinished = false;
            m_user.ControlledEntity.ChangeCharacter(model, OnMorphingFinishedAction);
            // Listeners are told at once, before morphing has finished.
            OnCharacterModelChanged(m_user.ControlledEntity, model);
        }

        [UpdateAttribute(1000)]
        private void TimedUpdate(long deltaFrames)
        {
            // On the first poll after morphing finished, this closes the progress screen and
            // unschedules itself; until then each poll does nothing.
            if (m_morphingFinished)
            {
                if (m_progressScreen != null)
                {
                    m_progressScreen.CloseScreen();
                    m_progressScreen = null;
                }
                MySession.Static.GameUpdateScheduler.RemoveScheduledUpdate(TimedUpdate);
            }
        }


        private void OnMorphingFinishedAction()
        {
            m_morphingFinished = true;
        }

        private string GetModelName(MyDefinitionId definitionId)
        {
            // Falls back to the subtype name when the definition is not a container or has no
            // model component.
            string name = definitionId.SubtypeName;

            MyContainerDefinition itemDef = MyDefinitionManager.Get<MyContainerDefinition>(definitionId);
            if (itemDef != null)
            {
                foreach (MyContainerDefinition.Component component in itemDef.Components)
                {
                    // The first model component's display name wins.
                    if (component.Definition is MyModelComponentDefinition modelComponentDef)
                    {
                        name = modelComponentDef.DisplayNameText;
                        break;
                    }
                }
            }
            return name;
        }

        private void ReloadModels()
        {
            m_availableModels.Clear();

            // Counts only accepted entries, so it is the position in m_availableModels, e.g. with
            // a hidden entry between two playable ones the second playable one gets index 1.
            int index = 0;
            foreach (var characterList in MyDefinitionManager.GetOfType<MyCharacterListDefinition>())
            {
                foreach (var characterEntry in characterList.Characters)
                {
                    if (characterEntry.Playable && characterEntry.Public)
                    {
                        string name = GetModelName(characterEntry.Id);
                        m_availableModels.Add(new MyTuple<MyDefinitionId, string>(characterEntry.Id, name));

                        // Records the current model's position as both the original and the
                        // selected index.
                        if (m_user.ControlledEntity.DefinitionId == characterEntry.Id)
                        {
                            m_originalIndex = index;
                            m_index = m_originalIndex;
                        }
                        index++;
                    }
                }
            }
        }
    }
}
