/*
 * Turns items in an entity inventory into timed power: each fuel item kind or item tag in the
 * definition maps to a burn duration, and one unit is removed from the inventory to start each
 * burn. The server owns the burn state and fuel removal, while clients send TurnOn or TurnOff to
 * the server through events and mirror the state from broadcasts that carry the fuel id and
 * progress. While burning, the depletion moment is kept as an absolute game time, and a scheduled
 * Update fires when it passes to burn the next unit or switch off. While stopped, the leftover
 * burn is kept as a duration instead. Power consumers add demand through TryConsumePower and draw
 * time in bulk with ComputePotentialPower and ConsumePotentialPower.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Crafting;
using Medieval.ObjectBuilders.Components.Crafting;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Entities.Inventory.Constraints;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Session;
using VRage.Utils;

namespace Medieval.Entities.Components.Crafting.Power {
  [MyComponent(typeof(MyObjectBuilder_FuelComponent))]
  [MyDependency(typeof(MyComponentEventBus))]
  [MyDependency(typeof(MyInventory))]
  [ReplicatedComponent]
  public class MyFuelComponent :
    MyEntityComponent,
    IMyComponentEventProvider,
    IMyPowerProvider,
    IMyEventProxy,
    IMyEventOwner,
    IPowerProvider {
    /// <summary>
    /// Zero duration used as the lower bound for every clamp of remaining, requested and depletion
    /// times, and as the not-burning value of m_timeAtFuelDepletion.
    /// </summary>
    private static readonly TimeSpan ZeroTime = new TimeSpan(0L);
    public static readonly string TURN_ON_EVENT = "FuelOn";
    public static readonly string TURN_OFF_EVENT = "FuelOff";
    /// <summary>
    /// Event names answered by HasEvent; the same two names are invoked on the event bus when a
    /// burn starts and stops.
    /// </summary>
    private static HashSet<string> m_componentEvents = new HashSet<string>() { TURN_ON_EVENT, TURN_OFF_EVENT };

    [Automatic]
    private readonly MyComponentEventBus m_eventBus;
    private MyInventory m_fuelInventory;
    private MyFuelComponentDefinition m_definition;
    /// <summary>
    /// Full burn length of the current fuel unit, taken from the definition; FuelProgress divides
    /// by it, so zero yields a progress of 0.
    /// </summary>
    private TimeSpan m_maxFuelTime;
    /// <summary>
    /// Leftover burn of the current unit while stopped; TryConsumeFuel moves it into
    /// m_timeAtFuelDepletion and zeroes it when burning resumes.
    /// </summary>
    private TimeSpan m_remainingFuelTime;
    /// <summary>
    /// Absolute game time at which the burning unit runs out; it is zero while stopped.
    /// </summary>
    private TimeSpan m_timeAtFuelDepletion;
    /// <summary>
    /// Outstanding power demand, as a duration, not yet covered by a started fuel unit; each new
    /// unit subtracts its full burn length, clamped at zero.
    /// </summary>
    private TimeSpan m_requestedPower;
    private bool m_isReady;
    /// <summary>
    /// Set by Deserialize from the saved Enabled flag; OnAddedToScene turns it into one delayed
    /// TurnOnDelayed call.
    /// </summary>
    private bool m_scheduleDelayedStartup;

    public override string DebugName => "Fuel Component";

    public string ProviderName {
      get {
        return MyTexts.GetString(this.m_fuelInventory.DisplayName);
      }
    }

    public bool Enabled { get; private set; }

    public VRage.Game.MyDefinitionId? CurrentFuel { get; private set; }

    public MyInventory Inventory {
      get {
        return this.m_fuelInventory;
      }
    }

    /// <summary>
    /// Fraction of the current unit's burn left, from the depletion time while burning and from the
    /// saved leftover while stopped; e.g. a 60 s fuel with depletion at 130 s and 100 s elapsed
    /// gives 0.5, and a stopped 15 s leftover gives 0.25.
    /// </summary>
    public float FuelProgress {
      get {
        if (this.m_maxFuelTime.Ticks == 0L)
          return 0.0f;
        if (this.m_timeAtFuelDepletion > MySession.Static.ElapsedGameTime)
          return (float) ((this.m_timeAtFuelDepletion - MySession.Static.ElapsedGameTime).TotalMilliseconds / this.m_maxFuelTime.TotalMilliseconds);
        return this.m_remainingFuelTime.Ticks > 0L ? (float) (this.m_remainingFuelTime.TotalMilliseconds / this.m_maxFuelTime.TotalMilliseconds) : 0.0f;
      }
    }

    public float MaxFuelTime {
      get {
        return (float) this.m_maxFuelTime.TotalSeconds;
      }
    }

    public override void Init(VRage.Game.MyEntityComponentDefinition definition) {
      base.Init(definition);
      this.m_definition = definition as MyFuelComponentDefinition;
    }

    public override void OnAddedToContainer() {
      base.OnAddedToContainer();
      // With no fuel inventory named, inventory 0 is used without constraints. It is subscribed
      // to ContentsChanged before the early return.
      if (this.m_definition.FuelInventory == MyStringHash.NullOrEmpty) {
        this.m_fuelInventory = this.Entity.GetInventory(0);
        if (Sync.IsServer && this.m_fuelInventory != null)
          this.m_fuelInventory.ContentsChanged += new Action<MyInventoryBase>(this.OnInventoryChanged);
        return;
      } else {
        if (!(this.Entity.GetInventory(this.m_definition.FuelInventory) is MyInventory inventory))
          return;
        // Whitelists both exact item types and item tags from the FuelTimes keys, so the named
        // inventory accepts only items that can burn; keys whose type is the item tag definition
        // go to the tag list.
        MyItemTypeConstraint myItemTypeConstraint = new MyItemTypeConstraint();
        myItemTypeConstraint.IsWhitelist = true;
        MyItemTagConstraint constraint = new MyItemTagConstraint();
        constraint.IsWhitelist = true;
        MyCompositeInventoryConstraint inventoryConstraint = new MyCompositeInventoryConstraint();
        inventoryConstraint.Add((MyInventoryConstraint) myItemTypeConstraint);
        inventoryConstraint.Add((MyInventoryConstraint) constraint);
        foreach (KeyValuePair<VRage.Game.MyDefinitionId, TimeSpan> fuelTime in this.m_definition.FuelTimes) {
          if (fuelTime.Key.TypeId == typeof (MyObjectBuilder_ItemTagDefinition))
            constraint.Add(fuelTime.Key.SubtypeId);
          else
            myItemTypeConstraint.Add(fuelTime.Key);
        }
        inventory.Constraint = (MyInventoryConstraint) inventoryConstraint;
        this.m_fuelInventory = inventory;
      }
      if (Sync.IsServer && this.m_fuelInventory != null)
        this.m_fuelInventory.ContentsChanged += new Action<MyInventoryBase>(this.OnInventoryChanged);
    }

    public override void OnAddedToScene() {
      base.OnAddedToScene();
      if (!this.m_scheduleDelayedStartup)
        return;
      this.m_scheduleDelayedStartup = false;
      // Starting is deferred to a scheduled callback rather than done while the component is being
      // added to the scene.
      this.AddScheduledCallback(new MyTimedUpdate(this.TurnOnDelayed), 1L);
    }

    public override void OnBeforeRemovedFromContainer() {
      base.OnBeforeRemovedFromContainer();
      if (this.m_fuelInventory != null) {
        if (Sync.IsServer)
          this.m_fuelInventory.ContentsChanged -= new Action<MyInventoryBase>(this.OnInventoryChanged);
        // The constraint is cleared only on the named inventory, since inventory 0 is never given
        // one.
        if (this.m_definition.FuelInventory != MyStringHash.NullOrEmpty && this.m_fuelInventory.InventoryId == this.m_definition.FuelInventory)
          this.m_fuelInventory.Constraint = (MyInventoryConstraint) null;
      }
      this.m_fuelInventory = (MyInventory) null;
    }

    public override bool IsSerialized {
      get {
        return true;
      }
    }

    public override MyObjectBuilder_EntityComponent Serialize(bool copy = false) {
      MyObjectBuilder_FuelComponent objectBuilderFuelComponent = base.Serialize(copy) as MyObjectBuilder_FuelComponent;
      TimeSpan remainingTime = this.m_remainingFuelTime;
      // While burning, the live value is the distance to the depletion time, because
      // m_remainingFuelTime is zero then; e.g. depletion at 130 s with 100 s elapsed saves 30 s.
      if (this.Enabled)
        remainingTime = this.m_timeAtFuelDepletion - MySession.Static.ElapsedGameTime;
      if (remainingTime < MyFuelComponent.ZeroTime)
        remainingTime = MyFuelComponent.ZeroTime;
      objectBuilderFuelComponent.Enabled = this.Enabled;
      MyObjectBuilder_FuelComponent sameBuilder = objectBuilderFuelComponent;
      VRage.Game.MyDefinitionId? currentFuel = this.CurrentFuel;
      SerializableDefinitionId? savedFuelId;
      if (!currentFuel.HasValue) {
        SerializableDefinitionId? noFuelId;
        savedFuelId = noFuelId = new SerializableDefinitionId?();
      } else
        savedFuelId = new SerializableDefinitionId?((SerializableDefinitionId) currentFuel.GetValueOrDefault());
      sameBuilder.CurrentFuelId = savedFuelId;
      objectBuilderFuelComponent.MaxFuelTime = this.m_maxFuelTime.Ticks;
      objectBuilderFuelComponent.RemainingFuelTime = remainingTime.Ticks;
      objectBuilderFuelComponent.RequestedPower = this.m_requestedPower.Ticks;
      return (MyObjectBuilder_EntityComponent) objectBuilderFuelComponent;
    }

    public override void Deserialize(MyObjectBuilder_EntityComponent builder) {
      base.Deserialize(builder);
      MyObjectBuilder_FuelComponent builderFuelComponent = builder as MyObjectBuilder_FuelComponent;
      SerializableDefinitionId? currentFuelId = builderFuelComponent.CurrentFuelId;
      VRage.Game.MyDefinitionId? loadedFuel;
      if (!currentFuelId.HasValue) {
        VRage.Game.MyDefinitionId? noFuel;
        loadedFuel = noFuel = new VRage.Game.MyDefinitionId?();
      } else
        loadedFuel = new VRage.Game.MyDefinitionId?((VRage.Game.MyDefinitionId) currentFuelId.GetValueOrDefault());
      this.CurrentFuel = loadedFuel;
      this.m_maxFuelTime = TimeSpan.FromTicks(builderFuelComponent.MaxFuelTime);
      this.m_remainingFuelTime = TimeSpan.FromTicks(builderFuelComponent.RemainingFuelTime);
      this.m_requestedPower = TimeSpan.FromTicks(builderFuelComponent.RequestedPower);
      // Enabled is not restored directly; the component is turned on again once it reaches the
      // scene, and that resumes the saved remaining time because CurrentFuel is restored as well.
      this.m_scheduleDelayedStartup = builderFuelComponent.Enabled;
    }

    /// <summary>
    /// Runs when the burning unit's scheduled time has passed. CurrentFuel is cleared first, so
    /// TryConsumeFuel cannot resume the spent unit and must take a new one; when there is no demand
    /// or no fuel, the turn-off broadcast and the local call both carry no fuel id.
    /// </summary>
    [Update(20, false)]
    public void Update(long deltaFrames) {
      this.CurrentFuel = new VRage.Game.MyDefinitionId?();
      if (Sync.IsServer) {
        if (this.m_requestedPower.Ticks > 0L && this.TryConsumeFuel()) {
          // A new unit pays off up to its full burn length of pending demand; e.g. 90 s pending
          // with a 60 s fuel leaves 30 s, which the next unit clears.
          this.m_requestedPower -= this.m_maxFuelTime;
          if (this.m_requestedPower < MyFuelComponent.ZeroTime)
            this.m_requestedPower = MyFuelComponent.ZeroTime;
        } else {
          MyMultiplayer.RaiseEvent<MyFuelComponent, SerializableDefinitionId?>(this, (Func<MyFuelComponent, Action<SerializableDefinitionId?>>) (x => new Action<SerializableDefinitionId?>(x.TurnOff_Notify)), this.CurrentFuel.HasValue ? new SerializableDefinitionId?((SerializableDefinitionId) this.CurrentFuel.GetValueOrDefault()) : new SerializableDefinitionId?(), new EndpointId());
          this.TurnOff_Notify(this.CurrentFuel.HasValue ? new SerializableDefinitionId?((SerializableDefinitionId) this.CurrentFuel.GetValueOrDefault()) : new SerializableDefinitionId?());
        }
      }
    }

    [Update(false)]
    private void TurnOnDelayed(long deltaFrames) {
      if (Sync.IsServer) {
        this.TurnOn();
      } else {
        if (this.m_remainingFuelTime > MyFuelComponent.ZeroTime && this.CurrentFuel.HasValue) {
          this.m_timeAtFuelDepletion = MySession.Static.ElapsedGameTime + this.m_remainingFuelTime;
          this.m_remainingFuelTime = MyFuelComponent.ZeroTime;
        }
        this.TurnOn_Succeeded();
      }
    }

    public void TurnOn() {
      if (!Sync.IsServer) {
        MyMultiplayer.RaiseEvent<MyFuelComponent>(this, (Func<MyFuelComponent, Action>) (x => new Action(x.TurnOn_Server)));
      } else {
        // An already burning component or an empty fuel inventory ends the call with no state
        // change and no notification.
        if (this.Enabled || !this.TryConsumeFuel())
          return;
        this.Enabled = true;
        Action<IMyPowerProvider, bool> powerStateChanged = this.PowerStateChanged;
        if(!(powerStateChanged == null))
          powerStateChanged((IMyPowerProvider) this, this.Enabled);
        PowerStateChangedDelegate onPowerChanged = this.OnPowerChanged;
        if(!(onPowerChanged == null))
          onPowerChanged(this, this.Enabled);
        this.m_eventBus?.Invoke(MyFuelComponent.TURN_ON_EVENT, false);
        MyMultiplayer.RaiseEvent<MyFuelComponent>(this, (Func<MyFuelComponent, Action>) (x => new Action(x.TurnOn_Succeeded)));
      }
    }

    public void TurnOff() {
      if (!Sync.IsServer) {
        MyMultiplayer.RaiseEvent<MyFuelComponent>(this, (Func<MyFuelComponent, Action>) (x => new Action(x.TurnOff_Server)));
      } else {
        if (!this.Enabled)
          return;
        // The live leftover is saved so the next TurnOn resumes the same unit instead of taking a
        // new one.
        this.m_remainingFuelTime = this.m_timeAtFuelDepletion - MySession.Static.ElapsedGameTime;
        if (this.m_remainingFuelTime < MyFuelComponent.ZeroTime)
          this.m_remainingFuelTime = MyFuelComponent.ZeroTime;
        this.m_timeAtFuelDepletion = MyFuelComponent.ZeroTime;
        this.Enabled = false;
        Action<IMyPowerProvider, bool> powerStateChanged = this.PowerStateChanged;
        if(!(powerStateChanged == null))
          powerStateChanged((IMyPowerProvider) this, this.Enabled);
        PowerStateChangedDelegate onPowerChanged = this.OnPowerChanged;
        if(!(onPowerChanged == null))
          onPowerChanged(this, this.Enabled);
        this.m_eventBus?.Invoke(MyFuelComponent.TURN_OFF_EVENT, false);
        // Removing the scheduled Update keeps a stopped component from consuming fuel when the old
        // depletion time passes.
        this.RemoveScheduledUpdate(new MyTimedUpdate(this.Update));
        MyMultiplayer.RaiseEvent<MyFuelComponent, SerializableDefinitionId?>(this, (Func<MyFuelComponent, Action<SerializableDefinitionId?>>) (x => new Action<SerializableDefinitionId?>(x.TurnOff_Notify)), this.CurrentFuel.HasValue ? new SerializableDefinitionId?((SerializableDefinitionId) this.CurrentFuel.GetValueOrDefault()) : new SerializableDefinitionId?());
      }
    }

    /// <summary>
    /// Looks up the burn duration by exact item id first, then by each of the item's tags as an
    /// item tag definition id, and returns the first match; a missing definition, empty FuelTimes
    /// or no match gives zero.
    /// </summary>
    public TimeSpan GetFuelTime(VRage.Game.MyDefinitionId id) {
      if (this.m_definition == null || this.m_definition.FuelTimes.Count == 0)
        return MyFuelComponent.ZeroTime;
      TimeSpan foundTime;
      if (this.m_definition.FuelTimes.TryGetValue(id, out foundTime))
        return foundTime;
      MyInventoryItemDefinition definition = MyDefinitionManager.Get<MyInventoryItemDefinition>(id);
      if (definition != null && definition.Tags != null && definition.Tags.Count != 0) {
        foreach (MyStringHash tag in definition.Tags) {
          if (this.m_definition.FuelTimes.TryGetValue(new VRage.Game.MyDefinitionId(typeof (MyObjectBuilder_ItemTagDefinition), tag), out foundTime))
            return foundTime;
        }
      }
      return MyFuelComponent.ZeroTime;
    }

    [Event(null, 367)]
    [Reliable]
    [Server]
    private void TurnOn_Server() {
      this.TurnOn();
    }

    [Event(null, 373)]
    [Reliable]
    [Broadcast]
    private void TurnOn_Succeeded() {
      this.Enabled = true;
      Action<IMyPowerProvider, bool> powerStateChanged = this.PowerStateChanged;
      if(!(powerStateChanged == null))
        powerStateChanged((IMyPowerProvider) this, this.Enabled);
      PowerStateChangedDelegate onPowerChanged = this.OnPowerChanged;
      if(!(onPowerChanged == null))
        onPowerChanged(this, this.Enabled);
      this.m_eventBus?.Invoke(MyFuelComponent.TURN_ON_EVENT, false);
    }

    [Event(null, 383)]
    [Reliable]
    [Broadcast]
    private void ConsumeFuel_Notify(float fuelProgress, SerializableDefinitionId currentFuel) {
      // Clients look up the burn length in their own definition and rebuild the depletion time
      // from the broadcast fraction; e.g. progress 1.0 with a 60 s fuel sets it 60 s ahead of the
      // local game time.
      this.CurrentFuel = new VRage.Game.MyDefinitionId?((VRage.Game.MyDefinitionId) currentFuel);
      this.m_maxFuelTime = this.GetFuelTime((VRage.Game.MyDefinitionId) currentFuel);
      this.m_timeAtFuelDepletion = MySession.Static.ElapsedGameTime + TimeSpan.FromMilliseconds((double) fuelProgress * this.m_maxFuelTime.TotalMilliseconds);
    }

    [Event(null, 391)]
    [Reliable]
    [Server]
    private void TurnOff_Server() {
      this.TurnOff();
    }

    [Event(null, 397)]
    [Reliable]
    [Broadcast]
    private void TurnOff_Notify(SerializableDefinitionId? remainingFuel) {
      SerializableDefinitionId? notifiedFuelId = remainingFuel;
      VRage.Game.MyDefinitionId? turnedOffFuel;
      if (!notifiedFuelId.HasValue) {
        VRage.Game.MyDefinitionId? noTurnedOffFuel;
        turnedOffFuel = noTurnedOffFuel = new VRage.Game.MyDefinitionId?();
      } else
        turnedOffFuel = new VRage.Game.MyDefinitionId?((VRage.Game.MyDefinitionId) notifiedFuelId.GetValueOrDefault());
      this.CurrentFuel = turnedOffFuel;
      // FuelProgress is read while m_timeAtFuelDepletion is still set, so a client that was
      // counting down keeps its live leftover; this must come before that time is zeroed below.
      this.m_remainingFuelTime = TimeSpan.FromMilliseconds((double) this.FuelProgress * this.m_maxFuelTime.TotalMilliseconds);
      if (this.m_remainingFuelTime < MyFuelComponent.ZeroTime) {
        this.m_remainingFuelTime = MyFuelComponent.ZeroTime;
        this.m_maxFuelTime = MyFuelComponent.ZeroTime;
      }
      this.m_timeAtFuelDepletion = MyFuelComponent.ZeroTime;
      this.RemoveScheduledUpdate(new MyTimedUpdate(this.Update));
      this.Enabled = false;
      Action<IMyPowerProvider, bool> powerStateChanged = this.PowerStateChanged;
      if(!(powerStateChanged == null))
        powerStateChanged((IMyPowerProvider) this, this.Enabled);
      PowerStateChangedDelegate onPowerChanged = this.OnPowerChanged;
      if(!(onPowerChanged == null))
        onPowerChanged(this, this.Enabled);
      this.m_eventBus?.Invoke(MyFuelComponent.TURN_OFF_EVENT, false);
    }

    /// <summary>
    /// Called on the server after any change to the fuel inventory. Pending demand with nothing
    /// burning starts a burn as soon as fuel arrives and charges that unit against the demand.
    /// Otherwise IsReady reports whether there is a paused leftover or any item matching a
    /// FuelTimes key.
    /// </summary>
    private void OnInventoryChanged(MyInventoryBase inventory) {
      if (!this.CurrentFuel.HasValue && this.m_requestedPower.Ticks > 0L) {
        this.TurnOn();
        if (!this.Enabled)
          return;
        this.m_requestedPower -= this.m_maxFuelTime;
        if (!(this.m_requestedPower < MyFuelComponent.ZeroTime))
          return;
        this.m_requestedPower = MyFuelComponent.ZeroTime;
      } else if (this.CurrentFuel.HasValue && this.m_remainingFuelTime.Ticks > 0L) {
        this.IsReady = true;
      } else {
        if (this.m_definition == null) {
          this.IsReady = false;
        } else {
          foreach (KeyValuePair<VRage.Game.MyDefinitionId, TimeSpan> fuelTime in this.m_definition.FuelTimes) {
            if (this.m_fuelInventory.FindItemFuzzy(fuelTime.Key) != null) {
              this.IsReady = true;
              return;
            }
          }
          this.IsReady = false;
        }
      }
    }

    /// <summary>
    /// Starts a burn and schedules Update for its end, returning false only when there is neither a
    /// paused leftover nor a matching item. A paused unit is resumed before any new item is taken.
    /// New items are searched in FuelTimes order, so the first listed key with a match wins, not
    /// the first item in the inventory.
    /// </summary>
    private bool TryConsumeFuel() {
      if (this.m_remainingFuelTime.Ticks > 0L && this.CurrentFuel.HasValue) {
        this.m_timeAtFuelDepletion = MySession.Static.ElapsedGameTime + this.m_remainingFuelTime;
        // The callback delay is the leftover in milliseconds; the cast drops any fraction of a
        // millisecond.
        this.AddScheduledCallback(new MyTimedUpdate(this.Update), (long) this.m_remainingFuelTime.TotalMilliseconds);
        this.m_remainingFuelTime = MyFuelComponent.ZeroTime;
        MyMultiplayer.RaiseEvent<MyFuelComponent, float, SerializableDefinitionId>(this, (Func<MyFuelComponent, Action<float, SerializableDefinitionId>>) (x => new Action<float, SerializableDefinitionId>(x.ConsumeFuel_Notify)), this.FuelProgress, (SerializableDefinitionId) this.CurrentFuel.Value);
        return true;
      }
      MyInventoryItem myInventoryItem = (MyInventoryItem) null;
      foreach (KeyValuePair<VRage.Game.MyDefinitionId, TimeSpan> fuelTime in this.m_definition.FuelTimes) {
        VRage.Game.MyDefinitionId key = fuelTime.Key;
        myInventoryItem = this.m_fuelInventory.FindItemFuzzy(key);
        if (myInventoryItem != null) {
          this.m_maxFuelTime = fuelTime.Value;
          this.m_timeAtFuelDepletion = MySession.Static.ElapsedGameTime + this.m_maxFuelTime;
          break;
        }
      }
      if (myInventoryItem == null)
        return false;
      this.CurrentFuel = new VRage.Game.MyDefinitionId?(myInventoryItem.DefinitionId);
      this.AddScheduledCallback(new MyTimedUpdate(this.Update), (long) this.m_maxFuelTime.TotalMilliseconds);
      // Only the server removes the unit; clients learn of the new burn through
      // ConsumeFuel_Notify.
      if (Sync.IsServer)
        this.m_fuelInventory.Remove(myInventoryItem, new int?(1));
      MyMultiplayer.RaiseEvent<MyFuelComponent, float, SerializableDefinitionId>(this, (Func<MyFuelComponent, Action<float, SerializableDefinitionId>>) (x => new Action<float, SerializableDefinitionId>(x.ConsumeFuel_Notify)), this.FuelProgress, (SerializableDefinitionId) this.CurrentFuel.Value);
      return true;
    }

    public bool HasEvent(string eventName) {
      return MyFuelComponent.m_componentEvents.Contains(eventName);
    }

    /// <summary>
    /// IsPowered, PowerEfficiency and Enabled all read the same flag, so efficiency is either 0 or
    /// 1.
    /// </summary>
    public bool IsPowered {
      get {
        return this.Enabled;
      }
    }

    public event Action<IMyPowerProvider, bool> PowerStateChanged;

    public bool IsReady {
      get {
        return this.m_isReady;
      }
      // ReadyStateChanged fires only when the value actually changes.
      private set {
        if (this.m_isReady == value)
          return;
        this.m_isReady = value;
        Action<IMyPowerProvider, bool> readyStateChanged = this.ReadyStateChanged;
        if (readyStateChanged == null)
          return;
        readyStateChanged((IMyPowerProvider) this, value);
      }
    }

    public event Action<IMyPowerProvider, bool> ReadyStateChanged;

    public void TryStart() {
      this.TurnOn();
    }

    public void TryStop() {
      this.TurnOff();
    }

    public float PowerEfficiency {
      get {
        return !this.Enabled ? 0.0f : 1f;
      }
    }

    public string PowerProviderName {
      get {
        return MyTexts.GetString(this.m_fuelInventory.DisplayName);
      }
    }

    public IEnumerable<MyInventoryBase> AdditionalInventories {
      get {
        yield return (MyInventoryBase) this.m_fuelInventory;
      }
    }

    public event PowerStateChangedDelegate OnPowerChanged;

    /// <summary>
    /// Demand is always added to m_requestedPower; while already burning that is all, and the
    /// Update at depletion pays it off with later units. Otherwise one unit is started here and its
    /// full burn length is charged, e.g. 45 s requested with a 60 s fuel leaves zero pending after
    /// clamping. On false the demand stays recorded, so a later inventory change can start the
    /// burn.
    /// </summary>
    public bool TryConsumePower(TimeSpan amount) {
      if (this.Enabled) {
        this.m_requestedPower += amount;
        return true;
      }
      this.m_requestedPower += amount;
      bool consumed = this.TryConsumeFuel();
      if (consumed) {
        this.m_requestedPower -= this.m_maxFuelTime;
        if (this.m_requestedPower < MyFuelComponent.ZeroTime)
          this.m_requestedPower = MyFuelComponent.ZeroTime;
        this.Enabled = true;
        Action<IMyPowerProvider, bool> powerStateChanged = this.PowerStateChanged;
        if(!(powerStateChanged == null))
          powerStateChanged((IMyPowerProvider) this, this.Enabled);
        PowerStateChangedDelegate onPowerChanged = this.OnPowerChanged;
        if(!(onPowerChanged == null))
          onPowerChanged(this, this.Enabled);
        this.m_eventBus?.Invoke(MyFuelComponent.TURN_ON_EVENT, false);
        MyMultiplayer.RaiseEvent<MyFuelComponent>(this, (Func<MyFuelComponent, Action>) (x => new Action(x.TurnOn_Succeeded)));
      }
      return consumed;
    }

    /// <summary>
    /// Withdraws demand that is no longer needed, never going below zero; a burn that has already
    /// started keeps running.
    /// </summary>
    public void ReturnPower(TimeSpan amount) {
      this.m_requestedPower -= amount;
      if (!(this.m_requestedPower < MyFuelComponent.ZeroTime))
        return;
      this.m_requestedPower = MyFuelComponent.ZeroTime;
    }

    /// <summary>
    /// Counts whole items in the inventory at their burn lengths, not the leftover of the current
    /// unit, and caps the sum at the window length. For example, three 60 s items give 120 s
    /// against a 120 s window and 180 s against a 300 s window. Items with no fuel time add zero.
    /// </summary>
    public TimeSpan ComputePotentialPower(TimeSpan startTime, TimeSpan endTime) {
      TimeSpan potentialTime = MyFuelComponent.ZeroTime;
      foreach (MyInventoryItem myInventoryItem in this.m_fuelInventory.Items) {
        TimeSpan fuelTime = this.GetFuelTime(myInventoryItem.DefinitionId);
        potentialTime += TimeSpan.FromMilliseconds(fuelTime.TotalMilliseconds * (double) myInventoryItem.Amount);
      }
      TimeSpan requestedTime = endTime - startTime;
      return potentialTime < requestedTime ? potentialTime : requestedTime;
    }

    /// <summary>
    /// Draws consumedTime from the paused leftover first, then from whole items, and returns the
    /// part that fuel could not cover. The scheduled Update is removed first because the depletion
    /// time is recomputed here.
    /// </summary>
    public TimeSpan ConsumePotentialPower(TimeSpan consumedTime) {
      this.RemoveScheduledUpdate(new MyTimedUpdate(this.Update));
      Dictionary<VRage.Game.MyDefinitionId, int> unitsToRemove = PoolManager.Get<Dictionary<VRage.Game.MyDefinitionId, int>>();
      // A negative result means the leftover alone covers the request; the excess stays as the new
      // leftover and the item loop is skipped.
      TimeSpan uncoveredTime = consumedTime - this.m_remainingFuelTime;
      this.m_remainingFuelTime = uncoveredTime < MyFuelComponent.ZeroTime ? TimeSpan.FromTicks(-uncoveredTime.Ticks) : MyFuelComponent.ZeroTime;
      foreach (MyInventoryItem myInventoryItem in this.m_fuelInventory.Items) {
        if (uncoveredTime.Ticks <= 0L)
          break;
        TimeSpan fuelTime = this.GetFuelTime(myInventoryItem.DefinitionId);
        // Units are charged one at a time; e.g. 80 s uncovered with a 60 s fuel takes two units
        // and ends at -40 s, so the second unit becomes the current fuel with 40 s left and a new
        // Update is scheduled for then.
        for (int index = 0; index < myInventoryItem.Amount; ++index) {
          if (!unitsToRemove.ContainsKey(myInventoryItem.DefinitionId))
            unitsToRemove[myInventoryItem.DefinitionId] = 1;
          else
            ++unitsToRemove[myInventoryItem.DefinitionId];
          uncoveredTime -= fuelTime;
          if (uncoveredTime < MyFuelComponent.ZeroTime) {
            TimeSpan dueTime = new TimeSpan(Math.Abs(uncoveredTime.Ticks));
            this.CurrentFuel = new VRage.Game.MyDefinitionId?(myInventoryItem.DefinitionId);
            this.m_maxFuelTime = fuelTime;
            this.m_remainingFuelTime = TimeSpan.FromTicks(Math.Abs(uncoveredTime.Ticks));
            this.m_timeAtFuelDepletion = MySession.Static.ElapsedGameTime + dueTime;
            this.Enabled = true;
            this.m_eventBus?.Invoke(MyFuelComponent.TURN_ON_EVENT, false);
            this.AddScheduledCallback(new MyTimedUpdate(this.Update), (long) dueTime.TotalMilliseconds);
            break;
          }
          // An exact match uses up the last unit fully, so nothing is left burning.
          if (uncoveredTime.Ticks == 0L)
            break;
        }
        if (uncoveredTime.Ticks <= 0L)
          break;
      }
      // Units are removed after the walk, so the Items collection does not change while it is
      // being enumerated; the pooled dictionary is then returned.
      foreach (KeyValuePair<VRage.Game.MyDefinitionId, int> keyValuePair in unitsToRemove)
        this.m_fuelInventory.RemoveItems(keyValuePair.Key, keyValuePair.Value);
      PoolManager.Return<Dictionary<VRage.Game.MyDefinitionId, int>>(ref unitsToRemove);
      if (uncoveredTime < MyFuelComponent.ZeroTime)
        uncoveredTime = MyFuelComponent.ZeroTime;
      return uncoveredTime;
    }

    public enum FuelChangeStatus {
      FuelConsumed = 0,
      MissingFuel = 1,
    }
  }
}
