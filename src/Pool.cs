using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed set of inactive clones of one prefab; spawning activates an unused one.
/// </summary>
public class Pool {
    List<GameObject> objects;

    public Pool(int count, GameObject prefab) {
        objects = new List<GameObject>(count);
        for (int i = 0; i < count; i++) {
            GameObject g = Object.Instantiate(prefab);
            g.SetActive(false);
            objects.Add(g);
        }
    }

    public GameObject FindUnused() {
        foreach (GameObject g in objects) {
            if (!g.activeSelf) {
                return g;
            }
        }
        return null;
    }
}
