/*
 * Session settings extended with defaults for inventory size, backup count, HUD names, sun and
 * season timing, solar altitude, floating object, fracture and bot caps, grid decay, hostile AI,
 * fast travel, reachability and building resources.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MedievalSessionSettings : MyObjectBuilder_SessionSettings
  {
    public float InventorySizeMultiplier = 3;
    /// <summary>
    /// MaxBackupSaves, MaxFloatingObjects and MaximumBots are shorts, so values above 32767 do not
    /// fit.
    /// </summary>
    public short MaxBackupSaves = 5;
    public bool ShowPlayerNamesOnHud = true;
    public float SunRotationIntervalMinutes = 120;
    public float DaysPerSeason = 7;
    public float MaxSolarAltitude = 0.785f;
    public short MaxFloatingObjects = 64;
    public int MaxActiveFracturePieces = 256;
    public bool EnableLargeDynamicGridDecay = true;
    public short MaximumBots = 10;
    public bool EnableHostileAI = true;
    public bool EnableFastTravel = true;
    public bool EnableTravelReachability = true;
    public bool BuildingRequiresResources = true;
  }
}
