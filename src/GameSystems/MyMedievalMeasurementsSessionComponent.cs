/*
 * Client-side session component that gathers gameplay analytics. On load it subscribes handlers to
 * static game events (research, area claims, fast travel, banner edits, quest log, toolbar pages,
 * janitor actions), and on unload it removes the same handlers. Each handler converts its event
 * arguments into strings or parameter dictionaries for the analytics singleton. Most handlers wrap
 * the report in an empty catch, so a failing report is dropped without reaching the event's
 * caller. Once per tick before simulation it also adds elapsed game time to a running total for
 * the local character's current model, and it adds those totals to the end-of-gameplay data.
 */
using System;
using System.Collections.Generic;
using MedievalEngineers.Game.Utils;
using Medieval.Entities.Components.Planet;
using Medieval.Entities.UseObject;
using Medieval.GUI.Ingame.Common;
using Medieval.ObjectBuilders.Definitions;
using Medieval.Entities.Components;
using Sandbox;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Platform;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Components;
using VRage.ModAPI;
using VRage.ObjectBuilders;
using VRageMath;
using VRage.Game.Entity;
using VRage.Entity.EntityComponents;

namespace Medieval.GameSystems
{
  [MySessionComponentDescriptor(MyUpdateOrder.BeforeSimulation)]
  public class MyMedievalMeasurementsSessionComponent : MySessionComponentMeasurements
  {
	/// <summary>
	/// Game time at the previous tick; zero means no tick has been recorded yet, which makes the
	/// first tick only store the time.
	/// </summary>
	private TimeSpan m_lastUpdateTime = new TimeSpan(0);
	/// <summary>
	/// Accumulated seconds keyed by the asset name of the local character's model; only the two
	/// names listed in GetGameplayEndData are reported.
	/// </summary>
	private Dictionary<string, double> m_timeAsEngineer = new Dictionary<string, double>();

	public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
	  {
		base.Init(sessionComponent);

	  // A dedicated server has no local player to measure, so it gets no per-tick updates and no
	  // event subscriptions.
	  if (Game.IsDedicated)
	  {
		SetUpdateOrder(MyUpdateOrder.NoUpdate);
		return;
	  }

	  MyResearchComponent.OnResearchUnlocked += MySessionComponentResearch_OnResearchUnlocked;

	  MyPlanetAreaOwnershipComponent.OnAreaClaimedLocally += MyPlanetAreaOwnershipComponent_OnAreaClaimedLocally;
	  MyFastTravelSystem.OnFastTravel += MyFastTravelSystem_OnFastTravel;
	  MyBannerComponent.Static.OnBannerChanged += MyBannerComponent_OnBannerChanged;
	  MyHandbookScreen.OnQuestLogOpened += OnQuestLogOpened;

	  MyToolbar.OnToolbarPageChanged += MyToolbar_OnToolbarPageChanged;
	  MyPlanetJanitorComponent.OnEntityRepositioned += MyPlanetJanitorComponent_OnEntityRepositioned;
	  MyPlanetJanitorComponent.OnEntityKilled += MyPlanetJanitorComponent_OnEntityKilled;
	}

	/// <summary>
	/// Removes every handler added in Init so the static events keep no references to this
	/// component after the session ends.
	/// </summary>
	protected override void UnloadData()
	{
	  base.UnloadData();

	  MyResearchComponent.OnResearchUnlocked -= MySessionComponentResearch_OnResearchUnlocked;

	  MyPlanetAreaOwnershipComponent.OnAreaClaimedLocally -= MyPlanetAreaOwnershipComponent_OnAreaClaimedLocally;
	  MyFastTravelSystem.OnFastTravel -= MyFastTravelSystem_OnFastTravel;
	  MyBannerComponent.Static.OnBannerChanged -= MyBannerComponent_OnBannerChanged;
	  MyHandbookScreen.OnQuestLogOpened -= OnQuestLogOpened;

	  MyToolbar.OnToolbarPageChanged -= MyToolbar_OnToolbarPageChanged;
	  MyPlanetJanitorComponent.OnEntityRepositioned -= MyPlanetJanitorComponent_OnEntityRepositioned;
	  MyPlanetJanitorComponent.OnEntityKilled -= MyPlanetJanitorComponent_OnEntityKilled;
	}

	private void MyPlanetAreaOwnershipComponent_OnAreaClaimedLocally(long areaId)
	{
	  int direction; Vector2I locationInArea;
	  // The packed area id splits into a face direction and an X/Y cell on that face, and each
	  // part is sent as its own string.
	  MyPlanetAreasComponent.UnpackAreaId(areaId, out direction, out locationInArea.X, out locationInArea.Y);
	  MyMedievalAnalytics.Instance.ReportClaimArea(direction.ToString(), locationInArea.X.ToString(), locationInArea.Y.ToString());
	}

	private void MySessionComponentResearch_OnResearchUnlocked(long playerId, string researchName, int researchesUnlocked)
	{
	  if (Game.IsDedicated)
		return;

	  try
		{
		MyMedievalAnalytics.Instance.ReportResearchUnlocked(researchName, researchesUnlocked);
	  }
	  catch
		{
	  }
	}

	private void MyFastTravelSystem_OnFastTravel(MyEntity entity, long fromAreaId, long toAreaId, int distance)
	  {
		// On a client only the local character's own fast travel is reported; on a dedicated
		// server every entity's travel passes this check.
		if(!Game.IsDedicated && entity != MySession.Static.LocalCharacter)
		  return;

	  try
		{
		int direction; Vector2I locationInArea;
		MyPlanetAreasComponent.UnpackAreaId(fromAreaId, out direction, out locationInArea.X, out locationInArea.Y);

		int direction0; Vector2I locationInArea0;
		MyPlanetAreasComponent.UnpackAreaId(toAreaId, out direction0, out locationInArea0.X, out locationInArea0.Y);

		MyMedievalAnalytics.Instance.ReportFastTravel(direction.ToString(), locationInArea.X.ToString(), locationInArea.Y.ToString(), direction0.ToString(), locationInArea0.X.ToString(), locationInArea0.Y.ToString(), distance);
	  }
	  catch
		{
	  }
	}

	private void MyBannerComponent_OnBannerChanged(MyBannerComponent.Banner banner)
	{
	  if (Game.IsDedicated)
		return;

	  try
		{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["banner_color_background"] = banner.BackgroundColor.ToString();
		// Layers are numbered from 1, so a banner with three layers adds banner_pattern_1 through
		// banner_pattern_3 plus the matching colors.
		for(int i = 1; i <= banner.LayerCount; i++)
		{
		  MyBannerComponent.BannerLayer layer = banner.GetLayer(i);
		  parameters["banner_pattern_" + i] = layer.Pattern.String;
		  parameters["banner_color_" + i] = layer.Color.ToString();
		}
		parameters["banner_bonuspattern"] = banner.BonusPattern;

		MyMedievalAnalytics.Instance.ReportBannerChange(parameters);
	  }
	  catch
		{
	  }
	}

	private void MyGuiBookScreenQuestLog_OnQuestAbandoned(MyStringHash questArcId, MyStringHash questId)
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		MyMedievalAnalytics.Instance.ReportQuestCancellation(questArcId.String, questId.String);
	  }
	  catch
		{
	  }
	}

	private void MyGuiBookScreenQuestLog_OnQuestTrackingChanged(MyStringHash questArcId, MyStringHash questId, bool isTracked)
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		MyMedievalAnalytics.Instance.ReportQuestTrackingChanged(questArcId.String, questId.String, isTracked);
	  }
	  catch
		{
	  }
	}

	private void OnQuestLogOpened()
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		MyMedievalAnalytics.Instance.ReportQuestLogOpen();
	  }
	  catch
		{
	  }
	}

	private void MyToolbar_OnToolbarPageChanged(int oldPage, int newPage)
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		MyMedievalAnalytics.Instance.ReportToolbarPageSwitch(oldPage, newPage);
	  }
	  catch
		{
	  }
	}

	private void MyGuiScreenToolbarConfigBase_OnToolbarItemChanged(int slot, string itemDefinitionId, string searchString)
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		// Changes with no search text produce no report.
		if (string.IsNullOrEmpty(searchString))
				return;

		MyMedievalAnalytics.Instance.ReportGScreenSearch(searchString, itemDefinitionId, slot);
		}
	  catch
		{
	  }
	}

	private void MyPlanetJanitorComponent_OnEntityRepositioned(MyEntity entityPickedUp, Vector3D pickupLocation, Vector3D dropOffLocation)
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		// The definition id is nullable; if it has no value, the resulting exception is caught
		// below and nothing is reported.
		MyMedievalAnalytics.Instance.ReportJanitorEntityRepositioned(entityPickedUp.DefinitionId.Value.ToString(), pickupLocation, dropOffLocation);
	  }
	  catch
		{
	  }
	}


	private void MyPlanetJanitorComponent_OnEntityKilled(MyEntity entityPickedUp, Vector3D killLocation)
	  {
		if (Game.IsDedicated)
		  return;

	  try
		{
		MyMedievalAnalytics.Instance.ReportJanitorEntityKilled(entityPickedUp.DefinitionId.Value.ToString(), killLocation);
	  }
	  catch
		{
	  }
	}

	/// <summary>
	/// Adds the per-model times to the base data, matching the keys case-insensitively against the
	/// two listed names while keeping each key's original spelling.
	/// </summary>
	public override Dictionary<string, object> GetGameplayEndData()
	{
	  Dictionary<string, object> parameters = base.GetGameplayEndData();

	  // Gender model specific time
	  List<string> genderBasedCompareStrings = new List<string>(new String[] { "medieval_male", "medieval_female" });
	  foreach(KeyValuePair<string, double> entry in m_timeAsEngineer)
	  {
		if(genderBasedCompareStrings.Contains(entry.Key.ToLower()))
		  parameters[entry.Key] = entry.Value;
	  }

	  return parameters;
	}

	public override void UpdateBeforeSimulation()
	{
	  TimeSpan currentTime = MySession.Static.ElapsedGameTime;
	  TimeSpan timeSinceLastUpdate = currentTime - m_lastUpdateTime;

	  // While the stored time is still zero or less, the tick only records the current time, so
	  // the first measured interval starts from a real previous tick.
	  if (m_lastUpdateTime.TotalSeconds <= 0)
	  {
		m_lastUpdateTime = currentTime;
		return;
	  }

	  m_lastUpdateTime = currentTime;

	  // For example, a previous time of 10.000 s and a current time of 10.016 s add 0.016 s to the
	  // current model's total.
	  TrackGenderTime(timeSinceLastUpdate.TotalSeconds);
	}

	private void TrackGenderTime(double timeInSeconds)
	{
	  if (MySession.Static == null || MySession.Static.LocalCharacter == null)
		return;

	  MyModelComponent component = MySession.Static.LocalCharacter.Components.Get<MyModelComponent>();
	  if (component == null)
		return;

	  string identifier = component.Model.AssetName; // gender model identifier

	  // The first time a model is seen its entry is created at zero and that tick's interval is
	  // not counted; later ticks add their intervals.
	  if (!m_timeAsEngineer.ContainsKey(identifier))
		m_timeAsEngineer[identifier] = 0.0f;
	  else
		m_timeAsEngineer[identifier] += timeInSeconds;
	}
  }
}
