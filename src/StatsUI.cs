/*
 * Keeps a visitors list in step with the vis array of each state the controller reports. Entries
 * are keyed by player id. New ids get an active clone of the hidden template, ids no longer
 * present are destroyed, and existing entries are left untouched. The header shows the visitor
 * count through localization.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatsUI : MonoBehaviour
{
    public Text visitors_header_text;
    public VisitorUI visitor_template;
    public GameObject visitors_content_root;
    NineKVisController control;
    Dictionary<string, VisitorUI> visitors_ui = new Dictionary<string, VisitorUI>();
    Queue<string> toremoves = new Queue<string>();
    void Awake()
    {
        control = GetComponentInParent<NineKVisController>();
        control.Changed += Control_Changed;
        // The template stays inactive; clones are activated one by one as visitors appear.
        visitor_template.gameObject.SetActive(false);
    }
    void Control_Changed(NineKPayload.Change change)
    {
        var after = change.after;
        var vis = after.gs.vis;
        for (int i = 0; i < vis.Length; i++)
        {
            var player = after.gs.vis[i];
            VisitorUI ui;
            // Set runs only when an entry is created, so an existing visitor is never re-set here;
            // a duplicate id in vis reuses the first entry.
            if (!visitors_ui.TryGetValue(player.id, out ui))
            {
                ui = Instantiate(visitor_template, visitors_content_root.transform);
                ui.name = "Visitor " + player.id;
                ui.gameObject.SetActive(true);
                ui.Set(player);
                visitors_ui.Add(player.id, ui);
            }
        }
        // Missing ids are collected into toremoves first, because removing from visitors_ui while
        // enumerating its Keys would invalidate the enumerator.
        foreach (var uid in visitors_ui.Keys)
        {
            bool exist = false;
            for (int i = 0; i < vis.Length; i++)
            {
                var player = after.gs.vis[i];
                if (player.id == uid)
                {
                    exist = true;
                    break;
                }
            }
            if (!exist)
            {
                toremoves.Enqueue(uid);
            }
        }
        while (toremoves.Count > 0)
        {
            var uid = toremoves.Dequeue();
            VisitorUI ui;
            if (visitors_ui.TryGetValue(uid, out ui))
            {
                Destroy(ui.gameObject);
                visitors_ui.Remove(uid);
            }
        }
        // The count comes from vis.Length, so three visitors pass "3" for "count".
        visitors_header_text.text = LocalizationService.Get("gameplay_statistic_visitor", "VISITORS", "count", vis.Length.ToString());
    }
    public void Close_Click()
    {
        gameObject.SetActive(false);
    }
}
