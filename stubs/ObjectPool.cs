// Stand-in for the object-pool add-on: a plain replacement written for this project with only the
// extension methods the game's scripts call. Recycled instances wait, inactive, under the GameObject
// named "ObjectPool" until a Spawn of the same prefab takes them again.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ObjectPool
{
    private static readonly Dictionary<GameObject, GameObject> PrefabOfSpawned = new Dictionary<GameObject, GameObject>();
    private static readonly Dictionary<GameObject, Stack<GameObject>> Recycled = new Dictionary<GameObject, Stack<GameObject>>();

    public static GameObject Spawn(this GameObject prefab, Transform parent) =>
        prefab.Spawn(parent, prefab.transform.localPosition, prefab.transform.rotation);

    public static Transform Spawn(this Transform prefab, Transform parent, Vector3 position, Quaternion rotation) =>
        prefab.gameObject.Spawn(parent, position, rotation).transform;

    private static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        GameObject obj = Recycled.TryGetValue(prefab, out var waiting) && waiting.Count > 0 ? waiting.Pop() : Object.Instantiate(prefab);
        PrefabOfSpawned[obj] = prefab;
        obj.transform.SetParent(parent);
        obj.transform.localPosition = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>Only a spawned instance is taken back, so recycling it twice changes nothing.</summary>
    public static void Recycle(this GameObject obj)
    {
        if (!PrefabOfSpawned.Remove(obj, out GameObject prefab))
        {
            return;
        }
        obj.transform.SetParent(GameObject.Find("ObjectPool").transform);
        obj.SetActive(false);
        if (!Recycled.ContainsKey(prefab))
        {
            Recycled[prefab] = new Stack<GameObject>();
        }
        Recycled[prefab].Push(obj);
    }

    public static void RecycleAll(this GameObject prefab)
    {
        foreach (GameObject obj in PrefabOfSpawned.Where(p => p.Value == prefab).Select(p => p.Key).ToList())
        {
            obj.Recycle();
        }
    }
}
