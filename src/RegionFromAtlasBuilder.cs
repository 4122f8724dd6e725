/*
 * Builds a UI region map from a JSON list of regions and the sprites in one Resources folder.
 * CreateMap runs from the component's context menu. It parses the JSON into RegionWrapper and
 * indexes each loaded sprite by name. It then sorts the regions by normalized centre, rows first
 * and then columns, and instantiates the prefab under the canvas for each region whose sprite_name
 * has a sprite. Regions without a sprite are logged and counted, not created.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Fractions of the canvas size; CreateMap negates y, so y grows downward from the top edge.
/// </summary>
[System.Serializable]
public class NormalizedPoint
{
    public float x;
    public float y;
}

/// <summary>
/// JsonUtility maps by field name, so these snake_case names must match the JSON keys exactly.
/// </summary>
[System.Serializable]
public class RegionData
{
    public string name;
    public string group;
    public string render_name;
    public string sprite_name;
    public NormalizedPoint original_center_normalized;
}

/// <summary>
/// JsonUtility cannot read a bare top-level array, so the JSON must be an object whose regions
/// field holds the list.
/// </summary>
[System.Serializable]
public class RegionWrapper
{
    public List<RegionData> regions;
}

public class RegionFromAtlasBuilder : MonoBehaviour
{
    [Header("Setup")]
    public RectTransform canvasRect;
    public GameObject regionPrefab;
    public TextAsset jsonAsset;

    [Tooltip("نام پوشه‌ی زیر Resources که Spriteها در آن هستند")]
    public string spriteFolderPath = "RegionSprites";

    [ContextMenu("🧱 Create Region Map from Folder")]
    public void CreateMap()
    {
        if (canvasRect == null || regionPrefab == null || jsonAsset == null)
        {
            Debug.LogError("❌ لطفاً canvasRect و regionPrefab و jsonAsset را در Inspector پر کنید.");
            return;
        }

        RegionWrapper wrapper = JsonUtility.FromJson<RegionWrapper>(jsonAsset.text);
        if (wrapper == null || wrapper.regions == null || wrapper.regions.Count == 0)
        {
            Debug.LogError("❌ فایل JSON معتبر نیست یا هیچ Region ندارد.");
            return;
        }

        // LoadAll returns every sprite under that path, including each slice of a multi-sprite
        // atlas texture.
        Sprite[] sprites = Resources.LoadAll<Sprite>(spriteFolderPath);
        Dictionary<string, Sprite> spriteDict = new Dictionary<string, Sprite>();

        if (sprites.Length == 0)
        {
            Debug.LogError($"❌ هیچ اسپرایتی در Resources/{spriteFolderPath} یافت نشد. مطمئن شو atlas در Resources و نامش درست است.");
            return;
        }
        else
        {
            Debug.Log($"📦 {sprites.Length} Sprite بارگذاری شد از Resources/{spriteFolderPath}:");
            foreach (var s in sprites)
            {
                // If two sprites share a name, the later one replaces the earlier in the lookup.
                spriteDict[s.name] = s;
                Debug.Log($"\u2003✔\uFE0F Sprite: {s.name}");
            }
        }

        // The sort also fixes sibling order, so lower regions draw over higher ones; List.Sort is
        // unstable, so equal centres keep no set order.
        wrapper.regions.Sort((a, b) =>
        {
            int yCompare = a.original_center_normalized.y.CompareTo(b.original_center_normalized.y);
            if (yCompare != 0) return yCompare;
            return a.original_center_normalized.x.CompareTo(b.original_center_normalized.x);
        });

        int created = 0, notFound = 0;

        foreach (RegionData region in wrapper.regions)
        {
            string lookupName = region.sprite_name;
            Debug.Log($"🔎 Looking for sprite: {lookupName}");

            if (!spriteDict.TryGetValue(lookupName, out Sprite sprite))
            {
                Debug.LogWarning($"⚠️ Sprite '{lookupName}' not found in spriteDict.");
                notFound++;
                continue;
            }

            GameObject go = Instantiate(regionPrefab, canvasRect);
            go.name = region.name;

            // The prefab must carry an Image, and SetNativeSize sizes the object to the sprite's
            // pixel size.
            Image img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.SetNativeSize();

            RectTransform rt = go.GetComponent<RectTransform>();
            // A top-left anchor with a centred pivot makes anchoredPosition place the sprite's
            // centre relative to the canvas's top-left corner.
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1); // بالا-چپ
            rt.pivot = new Vector2(0.5f, 0.5f);

            float canvasW = canvasRect.rect.width;
            float canvasH = canvasRect.rect.height;

            // Example: centre (0.25, 0.5) on a 1920×1080 canvas gives anchoredPosition (480,
            // -540).
            float posX = region.original_center_normalized.x * canvasW;
            float posY = -region.original_center_normalized.y * canvasH; // معکوس چون Y بالا-چپ

            rt.anchoredPosition = new Vector2(posX, posY);

            created++;
        }

        Debug.Log($"✅ Region map created. ساخته‌شده: {created} | پیدانشده: {notFound}");
    }
}
