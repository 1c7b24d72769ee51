// Stand-in for the engine's Sandbox.Game.SessionComponents: the sun's day cycle kept as set, with solar observations computed from the closest planet.
using System;
using Sandbox.Game.Entities;
using VRage.Game;
using VRage.Session;
using VRageMath;

namespace Sandbox.Game.SessionComponents
{
    public struct SolarObservation
    {
        public MyPlanet Planet;
        public Vector3D Location;
        public double Altitude;
        public double DistanceToSurface;
        public double Latitude;
        public double Longitude;
        public bool IsInside;
        public bool IsUnderground;
        public MyDefinitionId? Biome;
        public TimeSpan Time;
        public double SolarElevation;
        public double SolarAltitude;
        public float InterpolatedTimeOfDay;
        public Season Season;
        public TimesOfDay TimeOfDay;
    }

    public class MySectorWeatherComponent : MySessionComponent
    {
        public static MySectorWeatherComponent Static { get; private set; }

        private float? m_dayAngleOverride;

        public MySectorWeatherComponent()
        {
            Static = this;
        }

        public bool Enabled = true;
        public float DayDurationInMinutes = 120f;
        public TimeSpan DayOffset;
        public TimeSpan CurrentTime;
        public float SeasonAngle;
        public float SolarAltitudeInRadians = MathHelper.ToRadians(23.5f);
        public Vector3 SunDirection = Vector3.Down;

        public float GetDayAngle()
        {
            if (m_dayAngleOverride.HasValue)
                return m_dayAngleOverride.Value;
            double minutes = (CurrentTime + DayOffset).TotalMinutes;
            double fraction = DayDurationInMinutes > 0 ? minutes / DayDurationInMinutes % 1.0 : 0.0;
            return (float)(fraction * MathHelper.TwoPi);
        }

        public void SetSunOverride() => m_dayAngleOverride = null;

        public void SetSunOverride(float dayAngle, float seasonAngle)
        {
            m_dayAngleOverride = dayAngle;
            SeasonAngle = seasonAngle;
        }

        public SolarObservation CreateSolarObservation(TimeSpan time, Vector3D location)
        {
            var observation = new SolarObservation { Location = location, Season = Season.Spring, TimeOfDay = TimesOfDay.Noon };
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(location);
            if (planet == null)
                return observation;
            var local = location - planet.WorldMatrix.Translation;
            double distance = local.Length();
            observation.Planet = planet;
            observation.Altitude = distance - planet.AverageRadius;
            observation.DistanceToSurface = Math.Abs(observation.Altitude);
            observation.IsUnderground = observation.Altitude < 0;
            observation.IsInside = distance <= planet.MaximumRadius;
            if (distance > 0)
            {
                observation.Latitude = Math.Asin(MathHelper.Clamp(local.Y / distance, -1.0, 1.0));
                observation.Longitude = Math.Atan2(local.Z, local.X);
            }
            return observation;
        }
    }

    public class MySessionComponentVoxelHand : MySessionComponent
    {
        public const float GRID_SIZE = 1f;
    }
}
