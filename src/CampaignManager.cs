using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The campaign: islands laid out in sectors round the start island, linked outward, with the
/// boss island farthest away. The layout follows the save's world seed, so a saved campaign is
/// rebuilt the same.
/// </summary>
public class CampaignManager : MonoBehaviour {
    public static int islandsPerSector = 4;
    public const int numSectors = 8;

    public GUIStyle iconStyle = new GUIStyle();

    public SkillTree[] skillTree = {
        new SkillTree("EXP_ABSORB_RATE", eSkill.Drain, new int[] { 0, 4, 8, 12, 16, 20 }, new float[] { 1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f }),
        new SkillTree("EXP_CAPACITY", eSkill.Capacity, new int[] { 0, 4, 8, 12, 16, 20 }, new float[] { 25f, 30f, 35f, 40f, 45f, 50f }),
        new SkillTree("EXP_PROJECT_RATE", eSkill.Feed, new int[] { 0, 4, 8, 12, 16, 20 }, new float[] { 1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f }),
    };

    [System.NonSerialized]
    public Island[] islandList;

    bool inProgress;

    public void Generate(SaveGame save) {
        Restore(save);
        for (int i = 0; i < islandList.Length; i++) {
            save.levelState[i].locked = true;
            save.levelState[i].completed = false;
            save.levelState[i].lorePresent = islandList[i].obelisk >= 0;
        }
    }

    public void Restore(SaveGame save) {
        Random.InitState(save.worldSeed);
        int count = islandsPerSector * numSectors;
        islandList = new Island[count];

        // Island k of sector s sits on ring k, at the sector's angle with a little jitter. Rings
        // link outward, the inner ring links round, and every other sector links across on ring 2.
        for (int i = 0; i < count; i++) {
            int s = i / islandsPerSector;
            int k = i % islandsPerSector;
            Island isle = new Island();
            isle.idx = i;
            isle.seed = Random.Range(0, 100000);
            float angle = (s + Random.Range(-0.25f, 0.25f)) * Mathf.PI * 2f / numSectors;
            float radius = (k + 1f + Random.Range(-0.2f, 0.2f)) / (islandsPerSector + 0.5f);
            isle.coords = new Vector2(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius);
            isle.connections = new int[] { -1, -1, -1, -1 };
            islandList[i] = isle;
        }
        for (int i = 0; i < count; i++) {
            int s = i / islandsPerSector;
            int k = i % islandsPerSector;
            if (k + 1 < islandsPerSector) {
                Link(i, i + 1);
            }
            if (k == 0) {
                Link(i, ((s + 1) % numSectors) * islandsPerSector);
            }
            if (k == 2 && (s & 1) == 0) {
                Link(i, ((s + 1) % numSectors) * islandsPerSector + k);
            }
        }

        // Difficulty rises with the number of links from the start; the farthest island is the boss.
        int[] steps = StepsFrom(GetStartIsland());
        int boss = 0;
        for (int i = 0; i < count; i++) {
            if (steps[i] > steps[boss]) {
                boss = i;
            }
        }
        for (int i = 0; i < count; i++) {
            islandList[i].difficulty = Mathf.Clamp01(0.1f + 0.8f * steps[i] / steps[boss] + Random.Range(-0.05f, 0.05f));
        }
        islandList[boss].boss = true;
        islandList[boss].difficulty = 1f;

        // One obelisk for each story fragment: the last on the boss island, the others on
        // islands drawn from the rest.
        List<int> candidates = new List<int>();
        for (int i = 0; i < count; i++) {
            if (i != boss && i != GetStartIsland()) {
                candidates.Add(i);
            }
        }
        int fragments = Mathf.Max(1, save.totalLoreCount);
        for (int f = 0; f < fragments - 1 && candidates.Count > 0; f++) {
            int pick = Random.Range(0, candidates.Count);
            islandList[candidates[pick]].obelisk = f;
            candidates.RemoveAt(pick);
        }
        islandList[boss].obelisk = fragments - 1;

        inProgress = true;
    }

    void Link(int a, int b) {
        AddConnection(islandList[a], b);
        AddConnection(islandList[b], a);
    }

    void AddConnection(Island isle, int other) {
        for (int j = 0; j < isle.connections.Length; j++) {
            if (isle.connections[j] < 0) {
                isle.connections[j] = other;
                return;
            }
        }
    }

    int[] StepsFrom(int start) {
        int[] steps = new int[islandList.Length];
        for (int i = 0; i < steps.Length; i++) {
            steps[i] = -1;
        }
        Queue<int> open = new Queue<int>();
        steps[start] = 0;
        open.Enqueue(start);
        while (open.Count > 0) {
            int i = open.Dequeue();
            foreach (int c in islandList[i].connections) {
                if (c >= 0 && steps[c] < 0) {
                    steps[c] = steps[i] + 1;
                    open.Enqueue(c);
                }
            }
        }
        return steps;
    }

    public int GetStartIsland() {
        return 0;
    }

    public void Unlock(int island, SaveGame save) {
        save.levelState[island].locked = false;
    }

    public void Complete(int island, SaveGame save) {
        save.levelState[island].locked = false;
        save.levelState[island].completed = true;
    }

    public void UnlockLinked(int island, SaveGame save) {
        foreach (int c in islandList[island].connections) {
            if (c >= 0) {
                Unlock(c, save);
            }
        }
    }

    public bool IsInProgress() {
        return inProgress;
    }

    public void SetInProgress(bool b) {
        inProgress = b;
    }
}
