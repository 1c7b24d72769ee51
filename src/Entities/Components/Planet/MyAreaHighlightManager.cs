/*
 * Runs the fade of area group highlights on the session's fixed update. AddHighlight hands out
 * increasing ids starting at 1, shows the highlight and schedules the update; RemoveHighlight only
 * starts a fade-out. Each fixed update advances every highlight's alpha and drops those whose
 * fade-out has ended. The update unschedules itself once nothing is left.
 */
using System.Collections.Generic;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Engine;
namespace Medieval.Entities.Components.Planet;
public class MyAreaHighlightManager
{
    private int m_highlightCounter = 0;
    private readonly Dictionary<int, MyGroupHighlight> m_highlights;
    private readonly HashSet<int> m_highlightsToRemove;
    private bool m_updates;

    public MyAreaHighlightManager(MyPlanetAreaOwnershipComponent ownership)
    {
        m_highlights = new Dictionary<int, MyGroupHighlight>();
        m_highlightsToRemove = new HashSet<int>();
    }

    [FixedUpdate(false, -1)]
    internal void UpdateHighlights()
    {
        if (m_highlights.Count == 0)
        {
            // The count is checked before this pass, so unscheduling happens on the update after
            // the last highlight is dropped.
            RemoveFromUpdate();
        }
        foreach (var highlight in m_highlights)
        {
            var fade = highlight.Value.Fade;
            highlight.Value.UpdateAlpha();
            // A change from FadeOut to Normal during UpdateAlpha marks a finished fade-out.
            if (fade == MyGroupHighlight.FadeState.FadeOut && highlight.Value.Fade == MyGroupHighlight.FadeState.Normal)
            {
                m_highlightsToRemove.Add(highlight.Key);
            }
        }
        // Removal waits until enumeration is over, because changing a Dictionary while enumerating
        // it throws.
        if (m_highlightsToRemove.Count > 0)
        {
            foreach (var id in m_highlightsToRemove)
            {
                var highlight = m_highlights[id];
                m_highlights.Remove(id);
                // Id -1 lets a later AddHighlight register the highlight anew.
                highlight.Id = -1;
            }
            m_highlightsToRemove.Clear();
        }
    }

    private void AddForUpdate()
    {
        if (!m_updates)
        {
            MySession.Static.GameUpdateScheduler.AddFixedUpdate(UpdateHighlights);
            m_updates = true;
        }
    }

    private void RemoveFromUpdate()
    {
        if (m_updates)
        {
            MySession.Static.GameUpdateScheduler.RemoveFixedUpdate(UpdateHighlights);
            m_updates = false;
        }
    }

    public int AddHighlight(MyGroupHighlight highlight)
    {
        // A highlight that is already registered only fades in again and keeps its id.
        if (highlight.Id > 0 && m_highlights.ContainsKey(highlight.Id))
        {
            highlight.Fade = MyGroupHighlight.FadeState.FadeIn;
            return highlight.Id;
        }

        int id = ++m_highlightCounter;
        m_highlights.Add(id, highlight);
        highlight.Fade = MyGroupHighlight.FadeState.FadeIn;
        highlight.Id = id;
        highlight.Show();
        AddForUpdate();
        return id;
    }

    public void RemoveHighlight(MyGroupHighlight highlight)
    {
        // An unknown id is ignored; the stored instance, not the argument, is the one marked.
        if (m_highlights.TryGetValue(highlight.Id, out highlight))
        {
            highlight.Fade = MyGroupHighlight.FadeState.FadeOut;
        }
    }

    public void Clear()
    {
        foreach (var pair in m_highlights)
        {
            pair.Value.RemoveRenderObjects();
        }

        m_highlights.Clear();
        m_highlightsToRemove.Clear();
    }
}
