using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Visual effects: looping streams that live while they are triggered every frame, and one-shot
/// effects taken from the island's pools.
/// </summary>
public class FxManager : MonoBehaviour {
    public enum eFx {
        energySurge
    }

    public GameObject energySurge;

    class Looping {
        public GameObject obj;
        public int ticker;
    }

    Dictionary<int, Looping> looping = new Dictionary<int, Looping>();
    MenuManager menu;

    void Awake() {
        menu = GetComponent<MenuManager>();
    }

    /// <summary>
    /// Streams particles from one point to another for as long as the same id is triggered each
    /// frame; a couple of frames after the last trigger the stream is gone.
    /// </summary>
    public void TriggerLooping(eFx fx, int id, Vector3 from, Vector3 to) {
        Looping l;
        if (!looping.TryGetValue(id, out l)) {
            l = new Looping();
            l.obj = Instantiate(energySurge, from, Quaternion.identity, transform);
            looping[id] = l;
        }
        l.obj.transform.position = from;
        l.obj.transform.LookAt(to);
        l.obj.GetComponent<ParticleAttractor>().targetVec = to;
        l.obj.GetComponent<ParticleSystem>().Play();
        l.ticker = 2;
    }

    void Update() {
        List<int> ended = new List<int>();
        foreach (KeyValuePair<int, Looping> kv in looping) {
            if (--kv.Value.ticker < 0) {
                Destroy(kv.Value.obj);
                ended.Add(kv.Key);
            }
        }
        foreach (int id in ended) {
            looping.Remove(id);
        }
    }

    public void TriggerOneShot(Cell.eType type, Vector3 pos, Quaternion rot, Transform parent) {
        GameObject g = menu.isle.Spawn(type, pos, rot, parent);
        if (g) {
            g.GetComponent<vfxOneShot>().Init(this);
        }
    }

    public void Despawn(GameObject g) {
        menu.isle.Despawn(g);
    }
}
