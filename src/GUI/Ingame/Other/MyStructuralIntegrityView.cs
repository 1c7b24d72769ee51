/*
 * A control that, while the shared static Enabled flag is on, gathers structural-integrity objects
 * of grids near the active camera and draws them. Draw rebuilds this cached list only on every
 * 61st call and otherwise redraws the cached objects.
 */
#region using

using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.Components.Session;
using Sandbox.Graphics.GUI;
using Medieval.Entities.Components.Grid.StructuralIntegrityClassic;
using VRageMath;
using Sandbox.Game.World;


#endregion

namespace Medieval.GUI.Ingame.Other
{
  public class MyStructuralIntegrityView : MyGuiControlBase
  {
    private static bool m_enabled = false;
    /// <summary>
    /// Shared by all instances. Setting Enabled primes it to 60 so the next Draw queries at once.
    /// </summary>
    private static int m_queryCounter = 0;

    public static bool Enabled
    {
      get
      {
        return m_enabled;
      }
      set
      {
        m_enabled = value;
        m_queryCounter = 60;
      }
    }

    private List<MyEntity> m_tmpEntities = new List<MyEntity>();
    private List<MyStructuralIntegrity> m_integrity = new List<MyStructuralIntegrity>();

    public float Range = 1000;

    public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
    {
      if (Enabled)
      {
        // The comparison uses the value before the increment. Starting from 0, the counter reaches
        // 60 after 60 skipped draws, so a query runs on every 61st Draw.
        if (m_queryCounter++ == 60)
        {
          m_queryCounter = 0;
          m_tmpEntities.Clear();
          m_integrity.Clear();
          Vector3D position = MySector.ActiveCamera.GetPosition();
          // An axis-aligned cube reaching Range units from the camera along each axis, not a
          // sphere.
          BoundingBoxD localBox = new BoundingBoxD(position - Range, position + Range);
          MyGamePruningStructure.GetTopmostEntitiesInBox(ref localBox, m_tmpEntities, MyEntityQueryType.Both);
          for (var i = m_tmpEntities.Count - 1; i >= 0; --i)
          {
            var comp = m_tmpEntities[i].Components.Get<MyGridSIComponentClassic>();
            if (comp != null && comp.StructuralIntegrity != null)
            {
              m_integrity.Add(comp.StructuralIntegrity);
            }
          }
        }
        // Runs on every Draw from the cached list, so between queries it shows the set found by
        // the last query.
        for (int i = 0; i < m_integrity.Count; ++i)
        {
          m_integrity[i].Draw();
        }
      }
    }

    public MyStructuralIntegrityView()
      : base()
    {

    }
  }
}
