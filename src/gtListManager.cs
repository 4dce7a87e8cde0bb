using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// Named lists of texts (names, chat lines, popup titles) the game picks from at random. The lists
/// come from one JSON file under Resources: an object of categories, each an object of lists,
/// each an array of strings:
///   { "npc_breakup": { "intro": [ "text", ... ] }, "male_firstname": { "name": [ ... ] } }
/// A list is asked for by the hash (gtHelpers.Hash) of "category:list", e.g. "npc_breakup:intro".
/// </summary>
public class gtListManager : gtComponent
{
    readonly Dictionary<int, List<string>> lists = new Dictionary<int, List<string>>();

    /// <summary>
    /// Reads the lists from Resources/folder/file (a JSON TextAsset); at most maxCategories
    /// categories are read. Lists read before are replaced.
    /// </summary>
    protected gtDefaultResults Init(string folder, string file, int maxCategories)
    {
        lists.Clear();

        TextAsset asset = gtFileManager.LoadResource<TextAsset>(new AssetPath(folder, file, string.Empty));
        if (asset == null)
        {
            return gtDefaultResults.gtFailed;
        }

        Dictionary<string, object> categories = MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
        if (categories == null)
        {
            gtLogger.LogError("lists", gtErrorCode.BadData, "The list file {0} is not a JSON object.", file);
            return gtDefaultResults.gtFailed;
        }

        int categoryCount = 0;
        foreach (KeyValuePair<string, object> category in categories)
        {
            if (categoryCount >= maxCategories)
            {
                gtLogger.LogWarning("lists", "More than {0} list categories in {1}; the rest are skipped.", maxCategories, file);
                break;
            }

            ++categoryCount;
            Dictionary<string, object> categoryLists = category.Value as Dictionary<string, object>;
            if (categoryLists == null)
            {
                gtLogger.LogWarning("lists", "List category {0} is not an object; skipped.", category.Key);
                continue;
            }

            foreach (KeyValuePair<string, object> list in categoryLists)
            {
                List<object> items = list.Value as List<object>;
                if (items == null)
                {
                    gtLogger.LogWarning("lists", "List {0}:{1} is not an array; skipped.", category.Key, list.Key);
                    continue;
                }

                List<string> texts = new List<string>(items.Count);
                for (int i = 0; i < items.Count; ++i)
                {
                    if (items[i] != null)
                    {
                        texts.Add(items[i].ToString());
                    }
                }

                lists[gtHelpers.Hash(category.Key + ":" + list.Key)] = texts;
            }
        }

        return gtDefaultResults.gtSuccess;
    }

    /// <summary>
    /// A random text of the list with this hash; the empty string (with a warning) when there is
    /// no such list or it is empty.
    /// </summary>
    public string GetRandomItem(int listHash)
    {
        List<string> list;
        if (!lists.TryGetValue(listHash, out list) || list.Count == 0)
        {
            gtLogger.LogWarning("lists", "No list items for list hash {0}.", listHash);
            return string.Empty;
        }

        return list[Random.Range(0, list.Count)];
    }
}
