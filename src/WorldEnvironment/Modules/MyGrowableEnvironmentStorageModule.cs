/*
 * Tracks the growth step of each growable environment item in one sector, picks each step's model
 * and advances steps as game time passes. Items resume from saved change records (step, definition
 * index, time) that VerifyItemChange checks against the current definition, or start from a step
 * sampled with a position seed. CurrentGrowthSteps holds live steps, and a min-heap keyed by
 * absolute game seconds queues each next advance for OnRegrowthTick to drain. InvokeAction applies
 * an action's step change locally and sends it on, and HandleSyncEvent re-verifies and applies
 * server results. A spin lock guards most step and record updates.
 */
using Medieval.GameSystems;
using Sandbox;
using System.Collections.Generic;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.WorldEnvironment.Modules;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using Sandbox.Game.World;
using Sandbox.Definitions;
using System;
using VRage;
using VRage.Collections;
using VRage.Definitions;
using VRage.Logging;
using VRage.Game;
using VRage.Library.Threading;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRage.Profiler;
using VRage.Utils;

namespace Medieval.WorldEnvironment.Modules
{
    public class MyGrowableEnvironmentStorageModule : MyEnvironmentStorageModule
    {
        /// <summary>
        /// Formats the sector's hash code as uppercase hex, so a hash of 255 gives "FF".
        /// </summary>
        public string SectorId => $"{Sector.GetHashCode():X}";
        /// <summary>
        /// AddItems only registers for regrowth ticks when this value is 2 or less.
        /// </summary>
        public int SectorLod => Sector.MinViewedLod;

        /// <summary>
        /// Snapshot of one item's step and the absolute game second of its next queued advance,
        /// filled by GetGrowthState.
        /// </summary>
        internal struct Timing
        {
            public int Step;
            public long NextUpdate;
        }

        /// <summary>
        /// Record of one step change: the step set, the item's definition index at that moment (a
        /// later mismatch invalidates the record) and the game second it happened, which
        /// elapsed-time math subtracts from the current time. Step -1 marks a disabled item.
        /// </summary>
        private struct ChangeInfo
        {
            public int Step;
            public short DefinitionIndex;
            public long Time;
        }

        /// <summary>
        /// Sent by InvokeAction through RaiseSyncEvent and read back in HandleSyncEvent;
        /// PreviousStep lets the receiver find the action data of the step the action was taken
        /// from, since the change has already moved the item on.
        /// </summary>
        [VRage.Network.RpcSerializable]
        private struct ItemActionResult
        {
            public long Caller;
            public MyStringHash Action;
            public bool Success;
            public int PreviousStep;
            public ChangeInfo Change;
        }

        /// <summary>
        /// Live step per item position; -1 means the item shows no step, as after disabling.
        /// </summary>
        protected Dictionary<int, int> CurrentGrowthSteps = new Dictionary<int, int>();

        /// <summary>
        /// Step each item started from in AddItems before elapsed time was applied; OnRegrowthTick
        /// replays growth from it when the item has no change record.
        /// </summary>
        private readonly Dictionary<int, int> m_initialSteps = new Dictionary<int, int>();
        /// <summary>
        /// Change records keyed by item position; these are all that GetObjectBuilder saves.
        /// </summary>
        private readonly Dictionary<int, ChangeInfo> m_changes = new Dictionary<int, ChangeInfo>();
        /// <summary>
        /// Min-heap of item positions keyed by the absolute game second of their next advance;
        /// OnRegrowthTick pops all that are due.
        /// </summary>
        private readonly MyBinaryHeap<long, int> m_futureGrowthTimes = new MyBinaryHeap<long, int>();
        /// <summary>
        /// Guards step, record and heap updates made from the update, sync, action, enable and tick
        /// paths.
        /// </summary>
        private readonly SpinLockRef m_stepsLock = new SpinLockRef();
        
        protected override void Init(MyEnvironmentStorage sector, MyObjectBuilder_Base ob, MyDefinitionId definition)
        {
            base.Init(sector, ob, definition);
            var growableOb = ob as MyObjectBuilder_GrowableEnvironmentModule;
            if (growableOb != null)
            {
                // Only the records are loaded here; steps and heap entries are built later when
                // AddItems sees the items.
                foreach (var growthStep in growableOb.SavedGrowthSteps)
                {
                    m_changes[growthStep.Position] = new ChangeInfo
                    {
                        Step = growthStep.Step,
                        Time = growthStep.Time,
                        DefinitionIndex = growthStep.DefinitionIndex
                    };
                }
            }
        }

        protected override void Update(MyObjectBuilder_Base ob)
        {
            var growableOb = ob as MyObjectBuilder_GrowableEnvironmentModule;
            if (growableOb != null)
            {
                // The incoming records replace all existing ones rather than merging with them.
                m_changes.Clear();

                foreach (var growthStep in growableOb.SavedGrowthSteps)
                {
                    using (m_stepsLock.Acquire())
                    {
                        var change = new ChangeInfo()
                        {
                            Step = growthStep.Step,
                            DefinitionIndex = growthStep.DefinitionIndex,
                            Time = growthStep.Time
                        };
                        m_changes[growthStep.Position] = change;

                        // Records that fail verification are dropped or reset inside
                        // VerifyItemChange and are not rescheduled here.
                        if(VerifyItemChange(growthStep.Position, ref change))
                        {
                            MyGrowableEnvironmentItemDefinition definition;
                            if (!GetDefinitionFromPosition(growthStep.Position, out definition))
                                continue;

                            // Elapsed seconds since the change: a change at 100 read at 160 gives
                            // 60 for UpdateStep to advance through. Afterwards change.Time is
                            // added back so the heap key is absolute again.
                            var totalTime = MyEnvironmentRegrowthSystem.GameSeconds - change.Time;
                            var step = change.Step;
                            if (step != -1)
                                UpdateStep(ref step, ref totalTime, definition);

                            // Removes any earlier queued advance so the item is not in the heap
                            // twice.
                            m_futureGrowthTimes.Remove(growthStep.Position);
                            if (step != -1)
                            {
                                totalTime += change.Time;
                                m_futureGrowthTimes.Insert(growthStep.Position, totalTime);
                            }

                            CurrentGrowthSteps[growthStep.Position] = step;
                        }
                    }
                }

                // Models of every tracked item, not only the updated ones, are refreshed in one
                // batch.
                using (MyEnvironmentModelUpdateBatch m = new MyEnvironmentModelUpdateBatch(Sector))
                {
                    foreach (var pair in CurrentGrowthSteps)
                        SetModel(pair.Key, pair.Value, m);
                }
            }
        }

        /// <summary>
        /// Returns true when the record can be used as is, or when it marks a disabled item, whose
        /// definition index is then refreshed and stored. Otherwise the stored record is dropped
        /// and change is rewritten to the position-seeded starting step at time 0, or the item
        /// stops being tracked if it has no growable definition. Positions past the item list
        /// return false and change nothing.
        /// </summary>
        private bool VerifyItemChange(int position, ref ChangeInfo change)
        {
            if (Sector.Items.Count > position)
            {
                var itemDef = Sector.GetDefinitionForItem(position);
                if (!itemDef.HasValue)
                {
                    CurrentGrowthSteps.Remove(position);
                    return false;
                }

                var envDef = itemDef.Value;
                var currentDefIndex = Sector.Items[position].DefinitionIndex;
                // A -1 step needs no growth-step lookup, so it is accepted whatever the
                // definition.
                if (change.Step == -1)
                {
                    change.DefinitionIndex = currentDefIndex;
                    m_changes[position] = change;
                    return true;
                }
                
                var definition = MyDefinitionManager.Get<MyGrowableEnvironmentItemDefinition>(envDef.Subtype);
                // A record saved for another definition (index 3 while the item is now index 5) or
                // with a step past the definition's steps is rejected; an index of -1 matches any.
                if ((change.DefinitionIndex == currentDefIndex || change.DefinitionIndex == -1) && definition != null && definition.GrowthSteps.Length > change.Step)
                    return true;

                m_changes.Remove(position);
                if (definition != null)
                {
                    // Seeding by position makes the sample repeatable, so the same item always
                    // gets the same starting step.
                    var seed = MyHashUtils.UniformFloatFromSeed(position);
                    change.Step = definition.StartingSteps.Sample(seed);
                    change.Time = 0;
                    change.DefinitionIndex = currentDefIndex;
                    CurrentGrowthSteps[position] = definition.StartingSteps.Sample(seed);
                }
                else
                {
                    CurrentGrowthSteps.Remove(position);
                }
            }

            return false;
        }

        protected override void Close()
        {
            // Stops regrowth ticks for this module; the null-conditional covers a session without
            // the regrowth component.
            MySession.Static.Components.Get<MyEnvironmentRegrowthSystem>()?.UnregisterGrowableModule(this);
        }

        protected override MyObjectBuilder_EnvironmentModuleBase GetObjectBuilder()
        {
            // Null means nothing is saved for this module.
            if (m_changes.Count == 0)
                return null;

            var osb = new MyObjectBuilder_GrowableEnvironmentModule();
            foreach (var change in m_changes)
            {
                osb.SavedGrowthSteps.Add(new MyObjectBuilder_GrowableEnvironmentModule.GrowthStepInfo()
                {
                    Position = change.Key,
                    Step = change.Value.Step,
                    Time = change.Value.Time,
                    DefinitionIndex = change.Value.DefinitionIndex
                });
            }

            return osb;
        }

        /// <summary>
        /// For each item with a growable definition, picks a step, advances it by elapsed time,
        /// queues its next advance and batches its model. Items with a valid record resume from it;
        /// others sample a starting step.
        /// </summary>
        protected override void AddItems(Dictionary<short, List<int>> itemsByDefinition)
        {
            var m = new MyEnvironmentModelUpdateBatch(Sector);
            var time = MyEnvironmentRegrowthSystem.GameSeconds;
            foreach (var pair in itemsByDefinition)
            {
                var definition = Sector.Owner.GetItemDefinitionFromIndex(pair.Key);
                if (!definition.HasValue)
                    continue;

                var growableDefinition = MyDefinitionManager.Get<MyGrowableEnvironmentItemDefinition>(definition.Value.Subtype);
                if (growableDefinition == null)
                    continue;

                var items = pair.Value;
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var seed = MyHashUtils.UniformFloatFromSeed(item);
                    var initialStep = -1;
                    var totalTime = time;
                    ChangeInfo change;
                    // With no record, change stays default with Time 0, so the item is aged from
                    // game second 0: at GameSeconds 500 it advances through 500 seconds. A record
                    // that VerifyItemChange resets also ends with Time 0.
                    if (m_changes.TryGetValue(item, out change) && VerifyItemChange(item, ref change))
                    {
                        initialStep = change.Step;
                        totalTime -= change.Time;
                    }
                    else
                    {
                        initialStep = growableDefinition.StartingSteps.Sample(seed);
                    }

                    // Stored even when -1 so OnRegrowthTick finds every added item.
                    m_initialSteps[item] = initialStep;

                    if (initialStep != -1)
                    {
                        UpdateStep(ref initialStep, ref totalTime, growableDefinition);
                        CurrentGrowthSteps[item] = initialStep;

                        var step = growableDefinition.GrowthSteps[initialStep];
                        // A returned time of -1 means no further advance is scheduled.
                        if (totalTime != -1)
                        {
                            totalTime += change.Time;
                            m_futureGrowthTimes.Insert(item, totalTime);
                        }

                        var modelCollection =
                            MyDefinitionManager.Get<MyPhysicalModelCollectionDefinition>(
                                new MyDefinitionId(
                                    typeof(MyObjectBuilder_PhysicalModelCollectionDefinition),
                                    step.ModelCollectionSubtypeId));
                        if (modelCollection != null)
                        {
                            // Uses the same seed as SetModel and GetModelIndex, so this pick
                            // matches what VerifyModelConsistency expects.
                            var pickedModel = modelCollection.Items.Sample(seed);
                            m.Add(pickedModel, item);
                        }
                        else
                            UpdateItemModel(item, -1);
                    }
                }
            }

            m.Dispatch();

            // Only sectors viewed at detail level 2 or finer receive regrowth ticks.
            if (Sector.MinViewedLod <= 2)
            {
                var c = MySession.Static.Components.Get<MyEnvironmentRegrowthSystem>();
                if (c != null)
                    c.RegisterGrowableModule(this);
            }
        }

        /// <summary>
        /// Starts the item at its sampled step now, records that as a change so it is saved, and
        /// sets its model directly rather than through a batch.
        /// </summary>
        protected override void AddItem(int item, short definitionIndex)
        {
            var definition = Sector.Owner.GetItemDefinitionFromIndex(definitionIndex);

            if (!definition.HasValue)
                return;

            var growableDefinition = MyDefinitionManager.Get<MyGrowableEnvironmentItemDefinition>(definition.Value.Subtype);
            if (growableDefinition == null)
                return;

            var time = MyEnvironmentRegrowthSystem.GameSeconds;
            var seed = MyHashUtils.UniformFloatFromSeed(item);
            var initialStep = growableDefinition.StartingSteps.Sample(seed);
            
            var addChange = new ChangeInfo()
            {
                Time = time,
                Step = initialStep,
                DefinitionIndex = definitionIndex
            };
            m_changes[item] = addChange;

            // Zero elapsed time, so the value UpdateStep leaves is a delay from now; it is added
            // to time for the heap key.
            long remainingStepTime = 0;
            UpdateStep(ref initialStep, ref remainingStepTime, growableDefinition);
            
            CurrentGrowthSteps[item] = initialStep;

            var step = growableDefinition.GrowthSteps[initialStep];
            if (remainingStepTime != -1)
            {
                m_futureGrowthTimes.Insert(item, remainingStepTime + time);
            }
            
            var modelCollection = MyDefinitionManager.Get<MyPhysicalModelCollectionDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_PhysicalModelCollectionDefinition), step.ModelCollectionSubtypeId));
            if (modelCollection != null)
            {
                var model = MyDefinitionManager.Get<MyPhysicalModelDefinition>(modelCollection.Items.Sample(MyHashUtils.UniformFloatFromSeed(item)));
                if (model != null)
                {
                    var id = Sector.Owner.GetModelId(model);
                    UpdateItemModel(item, id);
                }
            }
        }

        protected override void RemoveItem(int item)
        {
            // Forgets every trace of the item, including any queued advance.
            m_changes.Remove(item);
            CurrentGrowthSteps.Remove(item);
            m_futureGrowthTimes.Remove(item);
        }

        protected override void OnItemEnable(int item, bool enable)
        {
            // Only disabling is handled: the item goes to step -1, a -1 record stamped now is kept
            // so it is saved, and the model is cleared. Its heap entry stays; OnRegrowthTick drops
            // it on seeing the -1 record.
            if (!enable)
            {
                using (m_stepsLock.Acquire())
                {
                    CurrentGrowthSteps[item] = -1;

                    var time = MyEnvironmentRegrowthSystem.GameSeconds;
                    if (Sector.GetDefinitionForItem(item).HasValue)
                    {
                        m_changes[item] = new ChangeInfo()
                        {
                            Step = -1,
                            Time = time,
                            DefinitionIndex = Sector.Items[item].DefinitionIndex
                        };
                    }
                }
                
                SetModel(item, -1);
            }
        }

        public int GetItemGrowthStep(int item)
        {
            // Untracked items return 0, the default int, not -1.
            CurrentGrowthSteps.TryGetValue(item, out var result);
            return result;
        }

        protected override void HandleSyncEvent(int itemId, object data, bool fromClient)
        {
            // Only server results are used. A successful result is re-verified and applied under
            // the lock, and the action is raised only if the definition, the previous step and its
            // action data are all found; a failed result is raised with null action data.
            if (data is ItemActionResult && !fromClient)
            {
                MyGrowableEnvironmentItemDefinition.GrowableActionData actionDef = null;
                var result = (ItemActionResult) data;
                if (result.Success)
                {
                    using (m_stepsLock.Acquire())
                    {
                        var change = result.Change;
                        if (VerifyItemChange(itemId, ref change))
                        {
                            ApplyChange(itemId, ref change);
                        }
                        else
                            return;
                    }

                    MyGrowableEnvironmentItemDefinition definition;
                    if (!GetDefinitionFromPosition(itemId, out definition))
                        return;
                    // The previous step is used because the action belongs to the step the item
                    // was in when it was invoked.
                    if (!definition.GrowthSteps.TryGetValue(result.PreviousStep, out var previousStep))
                        return;
                    if (!previousStep.Actions.TryGetValue(result.Action, out actionDef))
                        return;
                }
                
                ProfilerShort.Begin(result.Action.String);
                RaiseAction(result.Caller, itemId, result.Action, result.Success, actionDef);
                ProfilerShort.End();
            }
        }

        /// <summary>
        /// True only when the item has a growable definition, is tracked, is not at -1 and its
        /// current step lists the action.
        /// </summary>
        public override bool SupportsAction(int item, MyStringHash actionName)
        {
            MyGrowableEnvironmentItemDefinition definition;
            if (!GetDefinitionFromPosition(item, out definition))
                return false;

            if (!CurrentGrowthSteps.TryGetValue(item, out int currentStep))
                return false;

            if (currentStep == -1)
                return false;
            
            return definition.GrowthSteps[currentStep].Actions.ContainsKey(actionName);
        }

        protected override void InvokeAction(long caller, int item, MyStringHash action)
        {
            // Computes and applies the change under the lock, raises the action locally, then
            // sends the result, success or not, through RaiseSyncEvent.
            var result = new ItemActionResult()
            {
                Action = action,
                Caller = caller
            };

            MyGrowableEnvironmentItemDefinition.GrowableActionData actionData;
            using (m_stepsLock.Acquire())
            {
                InvokeActionInternal(item, action, out actionData, ref result);
                if (result.Success)
                {
                    ApplyChange(item, ref result.Change);
                }
            }

            RaiseAction(caller, item, action, result.Success, actionData);
            RaiseSyncEvent(item, result, false);
        }

        public override void DebugDraw()
        {
        }

        /// <summary>
        /// Pops every item due at or before time, advances its step from its record (or from its
        /// initial step at time 0) and requeues it if still growing; models are set in one batch
        /// disposed at the end.
        /// </summary>
        public void OnRegrowthTick(long time)
        {
            using(var m = new MyEnvironmentModelUpdateBatch(Sector))
            {
                while (m_futureGrowthTimes.Count > 0 && m_futureGrowthTimes.MinKey() <= time)
                {
                    int item;
                    // Only the pop is locked; the due check above reads the heap without the lock.
                    using(m_stepsLock.Acquire())
                        item = m_futureGrowthTimes.RemoveMin();

                    MyGrowableEnvironmentItemDefinition definition;
                    if (GetDefinitionFromPosition(item, out definition))
                    {
                        var remainingTime = time;

                        int currentStep;
                        using (m_stepsLock.Acquire())
                        {
                            ChangeInfo change;
                            if (m_changes.TryGetValue(item, out change))
                            {
                                // Elapsed time since the record: a tick at 160 with a record at
                                // 100 gives 60.
                                remainingTime -= change.Time;
                                // Disabled items end here; popping already removed their heap
                                // entry.
                                if (change.Step == -1)
                                    continue;

                                currentStep = change.Step;
                            }
                            else
                            {
                                // Without a record, growth counts from game second 0 as in
                                // AddItems, and change stays default so the requeue below adds 0.
                                currentStep = m_initialSteps[item];
                            }

                            if (CurrentGrowthSteps[item] == -1)
                                continue;

                            UpdateStep(ref currentStep, ref remainingTime, definition);
                            CurrentGrowthSteps[item] = currentStep;
                            if (remainingTime != -1 && currentStep != -1)
                            {
                                remainingTime += change.Time;
                                m_futureGrowthTimes.Insert(item, remainingTime);
                            }
                        }

                        SetModel(item, currentStep, m);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false, with definition null, for positions outside the item list, negative
        /// definition indexes, unknown definitions or non-growable ones.
        /// </summary>
        protected bool GetDefinitionFromPosition(int item, out MyGrowableEnvironmentItemDefinition definition)
        {
            definition = null;
            if (item < 0 || item >= Sector.Items.Count)
                return false;
            var itemInfo = Sector.Items[item];
            if (itemInfo.DefinitionIndex < 0)
                return false;
            var def = Sector.Owner.GetItemDefinitionFromIndex(itemInfo.DefinitionIndex);
            definition = def.HasValue ? MyDefinitionManager.Get<MyGrowableEnvironmentItemDefinition>(def.Value.Subtype) : null;
            return definition != null;
        }

        /// <summary>
        /// Recomputes the model id SetModel would pick for step from the same position seed; -1 for
        /// a negative step or a missing collection or model.
        /// </summary>
        private short GetModelIndex(int item, int step)
        {

            MyGrowableEnvironmentItemDefinition definition;
            if (!GetDefinitionFromPosition(item, out definition))
                return -1;

            MyDefinitionId pickedModel = default(MyDefinitionId);
            MyPhysicalModelCollectionDefinition defGroup = null;
            if (step >= 0)
            {
                var s = definition.GrowthSteps[step];
                defGroup = MyDefinitionManager.Get<MyPhysicalModelCollectionDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_PhysicalModelCollectionDefinition), s.ModelCollectionSubtypeId));
            }

            if (defGroup != null)
            {
                var seed = item.UniformFloatFromSeed();
                pickedModel = defGroup.Items.Sample(seed);
            }
            
            var modelDefinition = !pickedModel.TypeId.IsNull ? MyDefinitionManager.Get<MyPhysicalModelDefinition>(pickedModel) : null;

            if (modelDefinition == null)
                return -1;

            return Sector.Owner.GetModelId(modelDefinition);
        }

        /// <summary>
        /// Picks the step's model by position seed; a negative step leaves pickedModel default,
        /// which clears the model. With a batch the pick is queued for the caller to dispatch;
        /// without one it is resolved and applied now, falling back to -1.
        /// </summary>
        protected void SetModel(int item, int step, MyEnvironmentModelUpdateBatch batch = null)
        {
            MyGrowableEnvironmentItemDefinition definition;
            if (!GetDefinitionFromPosition(item, out definition))
                return;

            MyDefinitionId pickedModel = default(MyDefinitionId);
            MyPhysicalModelCollectionDefinition defGroup = null;
            if (step >= 0)
            {
                MyGrowableEnvironmentItemDefinition.ItemGrowthStep s = definition.GrowthSteps[step];
                defGroup = MyDefinitionManager.Get<MyPhysicalModelCollectionDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_PhysicalModelCollectionDefinition), s.ModelCollectionSubtypeId));
            }

            if (defGroup != null)
            {
                var seed = item.UniformFloatFromSeed();
                pickedModel = defGroup.Items.Sample(seed);
            }

            if (batch != null)
            {
                batch.Add(pickedModel, item);
            }
            else
            {
                var modelDefinition = !pickedModel.TypeId.IsNull ? MyDefinitionManager.Get<MyPhysicalModelDefinition>(pickedModel) : null;
                var id = modelDefinition != null ? Sector.Owner.GetModelId(modelDefinition) : (short)-1;
                UpdateItemModel(item, id);
            }
        }

        /// <summary>
        /// The definition rewrites step and time; callers treat a time of -1 as nothing to schedule
        /// and otherwise add the change's time to get the absolute heap key.
        /// </summary>
        private void UpdateStep(ref int step, ref long time, MyGrowableEnvironmentItemDefinition definition)
        {
            definition.UpdateState(ref step, ref time);
        }
        
        /// <summary>
        /// The item must be in CurrentGrowthSteps, since the indexer below throws for untracked
        /// items, unlike TryGetActionData. Returns null at step -1 or when the step lacks the
        /// action.
        /// </summary>
        public MyDefinitionId? GetActionDefinitionId(int item, MyStringHash actionName)
        {
            MyGrowableEnvironmentItemDefinition definition;
            if (!GetDefinitionFromPosition(item, out definition))
                return null;

            int step = CurrentGrowthSteps[item];
            if (step == -1)
                return null;

            if (!definition.GrowthSteps[step].Actions.TryGetValue(actionName, out var actionData))
                return null;

            return actionData.Id;
        }

        /// <summary>
        /// Success stays false on any failed check. PreviousStep is set once the item is found
        /// tracked, even when a negative step ends the call right after.
        /// </summary>
        private void InvokeActionInternal(int item, MyStringHash actionName, out MyGrowableEnvironmentItemDefinition.GrowableActionData actionData, ref ItemActionResult result)
        {
            actionData = null;
            result.Success = false;
            
            MyGrowableEnvironmentItemDefinition definition;
            if (!GetDefinitionFromPosition(item, out definition))
                return;

            ChangeInfo change;
            if (!CurrentGrowthSteps.TryGetValue(item, out var currentStep))
                return;

            result.PreviousStep = currentStep;

            if(currentStep < 0)
                return;

            if (!definition.GrowthSteps[currentStep].Actions.TryGetValue(actionName, out actionData))
                return;

            if (!Sector.GetDefinitionForItem(item).HasValue)
                return;
            
            // The record carries the action's next step, the current time and the item's
            // definition index, so VerifyItemChange accepts it on the receiving side.
            change.Step = actionData.NextStep;
            change.Time = MyEnvironmentRegrowthSystem.GameSeconds;
            change.DefinitionIndex = Sector.Items[item].DefinitionIndex;
            result.Change = change;
            result.Success = true;
        }

        public bool TryGetActionData(int item, MyStringHash actionName, out MyGrowableEnvironmentItemDefinition.GrowableActionData actionData)
        {
            actionData = null;
            if (!GetDefinitionFromPosition(item, out var definition))
                return false;
            if (!CurrentGrowthSteps.TryGetValue(item, out var currentStep))
                return false;
            if (currentStep < 0)
                return false;
            return definition.GrowthSteps[currentStep].Actions.TryGetValue(actionName, out actionData);
        }

        /// <summary>
        /// Stores the record first, so it is saved even when no definition is found. The step is
        /// then advanced from zero elapsed time, the model set directly, and the heap entry
        /// replaced with change.Time plus the returned delay.
        /// </summary>
        private void ApplyChange(int item, ref ChangeInfo change)
        {
            m_changes[item] = change;

            MyGrowableEnvironmentItemDefinition definition;
            if (!GetDefinitionFromPosition(item, out definition))
            {
                MyLog.Default.Error("No growable definition found for item {0}! This is most likely caused by mismatching data between server and client.", item);
                return;
            }

            var step = change.Step;
            long remainingStepTime = 0;
            UpdateStep(ref step, ref remainingStepTime, definition);
            
            SetModel(item, step);

            m_futureGrowthTimes.Remove(item);
            CurrentGrowthSteps[item] = step;
            if (remainingStepTime != -1)
            {
                m_futureGrowthTimes.Insert(item, change.Time + remainingStepTime);
            }
        }

        /// <summary>
        /// Compares each tracked item's stored model index with the one GetModelIndex recomputes,
        /// logging each mismatch; returns false if any differ.
        /// </summary>
        public bool VerifyModelConsistency()
        {
            var ok = true;
            foreach (var step in CurrentGrowthSteps)
            {
                var modelIdx = GetModelIndex(step.Key, step.Value);
                if (modelIdx != Sector.Items[step.Key].ModelIndex)
                {
                    MyLog.Default.Error("Item {0} has model index {1} but is expected to have index {2}.", step.Key, Sector.Items[step.Key].ModelIndex, modelIdx);
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Reports each tracked item's step and queued advance time with the current game second;
        /// timings.Add throws if the dictionary already holds one of the positions.
        /// </summary>
        internal void GetGrowthState(Dictionary<int, Timing> timings, out long currentTime)
        {
            currentTime = MyEnvironmentRegrowthSystem.GameSeconds;
            foreach (var step in CurrentGrowthSteps)
            {
                long nextUpdate = default;
                m_futureGrowthTimes.GetKey(step.Key, ref nextUpdate);
                timings.Add(step.Key, new Timing
                {
                    Step = step.Value,
                    NextUpdate = nextUpdate
                });
            }
        }
    }
}
