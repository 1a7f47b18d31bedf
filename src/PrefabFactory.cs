/*
 * Instantiates prefabs by name or array index through a static instance set in Awake. A name that
 * isn't found or an out-of-range index returns null. Prefab names must be unique, because
 * Dictionary.Add throws on a duplicate key.
 */
using System.Collections.Generic;
using UnityEngine;

// This WON'T work unless we have called Awake() on an instance of PrefabFactory to initialise instance at least once.

public class PrefabFactory : MonoBehaviour {
    private static PrefabFactory instance;
    public GameObject[] prefabs;
    private Dictionary<string, GameObject> prefabsByName; 

    void Awake () {
        instance = this;
        prefabsByName = new Dictionary<string, GameObject>();
        foreach (GameObject go in prefabs) {
            prefabsByName.Add(go.name, go);
        }
    }

    public static GameObject gameObjectForPrefabName(string prefabName) {
        if (instance.prefabsByName.ContainsKey(prefabName)) {
            GameObject prefab = instance.prefabsByName[prefabName];
            return GameObject.Instantiate<GameObject>(prefab);
        } else {
            return null;
        }
    }

    public static GameObject gameObjectForPrefabIndex(int prefabIndex) {
        if (prefabIndex >= 0 && prefabIndex < instance.prefabs.Length) {
            GameObject prefab = instance.prefabs[prefabIndex];
            return GameObject.Instantiate<GameObject>(prefab);
        } else {
            return null;
        }
    }
}
