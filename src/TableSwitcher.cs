/*
 * Each time it is enabled, rebuilds a list of TableSwitchItem rows, one per engine client whose
 * club is found in the local cache.
 */
using UnityEngine;

public class TableSwitcher : MonoBehaviour
{

    public TableSwitchItem item_template;
    public GameObject content_root;

    // Use this for initialization
    void Awake()
    {
        item_template.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Destroy takes effect at frame end, so childCount and the indices stay stable during this
        // loop, and the hidden template is skipped.
        for (int i = 0; i < content_root.transform.childCount; i++)
        {
            var child = content_root.transform.GetChild(i);
            if (child == item_template.transform)
                continue;
            GameObject.Destroy(child.gameObject);
        }
        foreach (var item in GambitEngine.Instance.Clients)
        {
            var club = Local.Cache.FindClub(item.Info.club_id);
            // Clients whose club is not cached get no row.
            if (club != null)
            {
                var clone = Instantiate(item_template, content_root.transform, false);
                clone.gameObject.SetActive(true);
                clone.Setup(item);
            }
        }
    }
}
