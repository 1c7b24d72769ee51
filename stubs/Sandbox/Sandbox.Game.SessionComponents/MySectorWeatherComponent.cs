// Stand-in for the engine's Sandbox.Game.SessionComponents: the sun's day cycle (a session component) on the session's clock, with solar observations (sun elevation, local time of day, season) computed from the closest planet.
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

    [MySessionComponent(AlwaysOn = true)]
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
        public TimeSpan CurrentTime => Session?.ElapsedGameTime ?? TimeSpan.Zero;
        public float SeasonAngle;
        public float SolarAltitudeInRadians = MathHelper.ToRadians(23.5f);
        /// <summary>
        /// This stub never updates SunDirection, so it stays Vector3.Down at every day angle; the
        /// game's day cycle moves the sun through the day.
        /// </summary>
        public Vector3 SunDirection = Vector3.Down;

        public float GetDayAngle() => GetDayAngle(CurrentTime);

        // The sun's angle around the planets' Y axis: 0 at midnight and pi at noon on longitude 0.
        private float GetDayAngle(TimeSpan time)
        {
            if (m_dayAngleOverride.HasValue)
                return m_dayAngleOverride.Value;
            double minutes = (time + DayOffset).TotalMinutes;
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
            double dayAngle = GetDayAngle(time);
            var seasonIndex = (int)Math.Floor(SeasonAngle / MathHelper.PiOver2) & 3;
            var observation = new SolarObservation { Location = location, Time = time, Season = (Season)(1 << seasonIndex), TimeOfDay = TimesOfDay.Noon };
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
                var toSun = new Vector3D(-Math.Cos(dayAngle), 0, -Math.Sin(dayAngle));
                observation.SolarElevation = Math.Asin(MathHelper.Clamp(Vector3D.Dot(local / distance, toSun), -1.0, 1.0));
                observation.SolarAltitude = observation.SolarElevation;
            }
            var localDay = (dayAngle - observation.Longitude) / MathHelper.TwoPi;
            observation.InterpolatedTimeOfDay = (float)(localDay - Math.Floor(localDay));
            observation.TimeOfDay = GetTimeOfDay(observation.InterpolatedTimeOfDay * 24);
            return observation;
        }

        private static TimesOfDay GetTimeOfDay(double hour)
        {
            if (hour < 1 || hour >= 23)
                return TimesOfDay.Midnight;
            if (hour < 5)
                return TimesOfDay.Night;
            if (hour < 7)
                return TimesOfDay.Dawn;
            if (hour < 11)
                return TimesOfDay.Morning;
            if (hour < 13)
                return TimesOfDay.Noon;
            if (hour < 17)
                return TimesOfDay.Afternoon;
            if (hour < 19)
                return TimesOfDay.Dusk;
            return TimesOfDay.Evening;
        }
    }

    public class MySessionComponentVoxelHand : MySessionComponent
    {
        public const float GRID_SIZE = 1f;
    }
}
