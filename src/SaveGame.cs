/*
 * Holds one serializable game save: settings, per-island level status, best times and a 20-by-20
 * story grid. Init builds a fresh save and picks the active story. AddLore and FindLore record and
 * look up collected fragments in that grid, keyed by island, and build the string-table ids for
 * their text. Each grid slot is 99 when no string exists for its id, 0 when the fragment exists
 * but is uncollected, and plus or minus (island id + 1) once collected, with the sign giving the
 * chosen option. Best times are kept per seed and difficulty and are written through
 * SaveLoad.Save.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// SaveLoad writes the whole list of saves with BinaryFormatter, so every field type held here,
/// including Stats, LevelStatus, Lore and TimeEntry, must be serializable as well.
/// </summary>
[System.Serializable]
public class SaveGame 
{
    public int tutorialStage = 0;
    public int storyid = 0;
    public int worldSeed = 3;
    public float difficulty = 1.0f;
    public float energy = 0;
    public Stats stats;
    public float volumeMusic = 0.8f;
    public float volumeSfx = 0.8f;
    public float sensitivity = 0.8f;
    public bool invertY = false;
    public bool vsync = false;
    public float magnetStrength = 1.0f;
    public int framerateCap = 60;
    public bool energyBarTop = false;
    public LevelStatus[] levelState;
    public Lore[] loreState;
    public string culture = "en";
    public int loreCount;
    public int totalLoreCount;
    public int[,] storyfragments;
    public List<TimeEntry> bestTimes = null;
    public int versionMajor;
    public int versionMinor;

    public SaveGame()
    {
    }
    
    /// <summary>
    /// Resets only part of the save; the audio, input and display settings and loreState keep their
    /// values, and Init assigns the remaining fields right after this call.
    /// </summary>
    void Flush()
    {
        worldSeed = 3;
        energy = 5;
		difficulty = 1;
        tutorialStage = 0;
        stats = null;
        levelState = null;
        loreCount = 0;    
        culture = "en";      
        bestTimes = null;
    }
    
    public void Init(int seed = -1)
    {
        Flush();
        stats = new Stats();
        stats.Init();
        versionMajor = MenuManager.versionMajor;
        versionMinor = MenuManager.versionMinor;

        bestTimes = new List<TimeEntry>();

        // Holds one entry for every island across all sectors, and each entry starts locked and
        // not completed.
        levelState = new LevelStatus[CampaignManager.islandsPerSector * CampaignManager.numSectors];
        for (int i = 0; i < levelState.Length; ++i)
        {
            levelState[i] = new LevelStatus();
            levelState[i].locked = true;
            levelState[i].completed = false;
        }
        
        string loc = "en";
        // English is loaded before InitStory because InitStory decides which slots exist by asking
        // StringTable.Exists.
        StringTable.LoadCulture(ref loc);

        InitStory();
        // Counts the stories whose first fragment has a string.
        int num_valid_stories = 0;
        for (int i = 0; i < 20; i++)
        {
            if (IsStoryValid(i))
                num_valid_stories++;
        }
        // For example, seed 7 with 3 valid stories gives 1 + 7 % 3 = 2.
        storyid = 1 + seed % num_valid_stories;
        int reset_attempt = 0;
        // Steps past completed stories and wraps from 2 back to 1; after the second wrap, storyid
        // is set back to the seed-based value and tested again.
        while(IsStoryComplete(storyid))
        {
            storyid++;
            if (storyid > 2)
            {
                storyid = 1;
                reset_attempt++;
                if (reset_attempt > 1)
                    storyid = 1 + seed % num_valid_stories;
            }
        }
        ResetStory(storyid);

		// Counts the leading slots that have text; if fragments 0 to 5 exist and slot 6 is 99,
		// totalLoreCount is 6.
		for (int i = 0; i < 20; i++)
		{
			if ( storyfragments[storyid, i] < 99)
			{
				totalLoreCount = i+1;
			} 
			else
			{
				break;
			}
		}

        // A negative seed takes the elapsed game time in milliseconds as the world seed.
        if (seed >= 0)
            worldSeed = seed;
        else
            worldSeed = (int)(Time.time*1000.0f);
		energy = 5;
    }

    /// <summary>
    /// Matches an entry by exact seed and exact float difficulty. With 42.0 stored, a time of 40.5
    /// replaces it, saves and returns true, while 43.0 returns false. A pair not seen before is
    /// inserted at the front, and the file is saved.
    /// </summary>
    public bool LogBestTime(float time, float difficulty, int seed)
    {
        if (bestTimes == null)
            bestTimes = new List<TimeEntry>();

        foreach (var i in bestTimes)
        {
            if (i.seed == seed && i.difficulty == difficulty)
            {
                if (i.time > time)
                {
                    i.time = time;
                    SaveLoad.Save();
                    return true;
                }
                else
                    return false;
            }
        }

        var entry = new TimeEntry();
        entry.time = time;
        entry.difficulty = difficulty;
        entry.seed = seed;
        bestTimes.Insert(0, entry);
        SaveLoad.Save();

        return true;
    }

    /// <summary>
    /// Returns -1 when no entry matches or when the list is null.
    /// </summary>
    public float GetBestTime(float difficulty, int seed)
    {
        if(bestTimes != null)
        {
            foreach (var i in bestTimes)
            {
                if (i.seed == seed && i.difficulty == difficulty)
                    return i.time;
            }
            return -1.0f;
        }
        else
        {
            return -1.0f;
        }
    }

    /// <summary>
    /// A level counts as completed only when a positive best time is stored for it.
    /// </summary>
    public bool GetCompletionStatus(float difficulty, int seed)
    {
        return (GetBestTime(difficulty, seed)>0.0f);
    }

    /// <summary>
    /// For example, (3, 7) gives "STORY03_07", option 0 gives "STORY03_07_PP", and any other option
    /// except -1 gives "STORY03_07_NN".
    /// </summary>
    static public string GetLoreId(int storyid, int fragment, int option = -1)
    {
        string loreId = "STORY" + storyid.ToString("00") + "_" + fragment.ToString("00");
        if (option == -1)
        {
            return loreId;
        }
        else
        {
            if (option == 0)
            {
                loreId = loreId + "_PP";
            }
            else
            {
                loreId = loreId + "_NN";
            }
        }
      
        return loreId;
    }

    /// <summary>
    /// Works on the first uncollected slot of the active story and returns null when none is left;
    /// with option -1 nothing is recorded and only the id is returned.
    /// </summary>
    public string AddLore(int island_id, int option = -1)
    {
        for (int i = 0; i < 20; i++)
        {
            if (storyfragments[storyid, i] == 0)
            {
                float lastratio = 0.5f;
                // A fragment is the last one when the slot after it has no string.
                bool islastfragment = (storyfragments[storyid, i + 1] == 99);
               
                if (islastfragment)
                {
                    int positives = 0;
                    for (int j = 0; j < i; j++)
                    {
                        if (storyfragments[storyid, j] > 0 )
                        {
                            positives++;
                        }
                    }
                    // For example, at i = 4 with earlier values 3, -2, 5 and 1, three are
                    // positive, so lastratio is 0.75.
                    lastratio = (float)positives / i;
                }
                if (option >= 0)
                {                    
                     // Island 4 with option 1 is stored as -5; FindLore later matches it by
                     // absolute value.
                     storyfragments[storyid, i] = (option==0? 1:-1)* (island_id + 1);
                    loreCount++;
                }
                string loreId = GetLoreId(storyid, i);
                switch (option)
                {
                    case 0:
                        // The triple suffix needs a strict majority of positive choices, so a
                        // ratio of exactly 0.5 gets the plain suffix.
                        loreId += islastfragment && lastratio > 0.5f ? "_PPP" : "_PP";
                        break;
                    case 1:
                        loreId += islastfragment && lastratio < 0.5f ? "_NNN" : "_NN";
                        break;
                }
                if (option >=0 )
                    Debug.Log("Unlocked lore <" + loreId + "> on island " + island_id);


                return loreId;
            }
        }

        return null;
    }
   
    /// <summary>
    /// Returns the id of a slot this island already filled; here the suffix comes from GetLoreId,
    /// so it is only ever _PP or _NN. Otherwise the call falls through to AddLore.
    /// </summary>
    public string FindLore(int island_id, int option =-1)
    {
        for(int i =0; i< 20;i++)
        {
            int pickedup = storyfragments[storyid, i];
            
            if(Mathf.Abs(pickedup) == island_id+1)
            {
                return GetLoreId(storyid, i, option);
            }
        }

        return AddLore(island_id, option);
    }

    /// <summary>
    /// Needs levelState to be set, either by Init or by loading a save.
    /// </summary>
    public int GetNumCompletedIslands()
    {
        int count = 0;
        for (int i = 0; i < levelState.Length; ++i)
        {
            if (levelState[i].completed == true)
                count++;
        }

        return count;
    }
    /// <summary>
    /// True once Init has found at least one fragment for the chosen story; SaveLoad.AnyValidGames
    /// uses this.
    /// </summary>
    public bool IsActive()
    {
		return totalLoreCount > 0;
	}

    /// <summary>
    /// The rows are stories and the columns are fragments, so the result depends on which string
    /// table is loaded at the time of the call.
    /// </summary>
    public void InitStory()
    {
       
        storyfragments = new int[20, 20];
        for (int i = 0; i < 20; ++i)
        {
            for (int j = 0; j < 20; ++j)
            {
                string loreId = GetLoreId(i, j);
                if (StringTable.Exists(loreId))
                {
                    storyfragments[i,j] = 0;
                }
                else
                {
                    storyfragments[i,j] = 99;
                }
            }
        }
      
    }

    public int GetNumStoriesCompleted()
    {
        int count = 0;
        for (int i = 0; i < 20; ++i)
        {
            if (IsStoryComplete(i))
            {
                count++;
            }
                
        }
        return count;
    }

    /// <summary>
    /// Clears the progress of one story back to 0 but keeps the 99 markers, so the slots without
    /// text stay excluded.
    /// </summary>
    public void ResetStory(int id)
    {
        for (int j = 0; j < 20; ++j)
        {
            
            if(storyfragments[id, j] != 99)
            {
             storyfragments[id, j] = 0;
            }
        }
    }

    /// <summary>
    /// A story needs at least one slot with text and no slot still at 0; a story whose slots are
    /// all 99 counts as incomplete.
    /// </summary>
    public bool IsStoryComplete(int id)
    {
        bool complete = false;
        for (int i = 0; i < 20; ++i)
        {
            if (storyfragments[id, i] != 99)
                complete = true;

        }
        if (complete)
        {
            for (int i = 0; i < 20; ++i)
            {
                if (storyfragments[id, i] == 0)
                    complete = false;
            }
        }
        return complete;
    }
    /// <summary>
    /// A story is valid when its fragment 0 has a string.
    /// </summary>
    public bool IsStoryValid(int id)
    {
        return (storyfragments[id, 0] != 99);
    }
    /// <summary>
    /// A deserialized save without a story grid gets a fresh one built from the current string
    /// table.
    /// </summary>
    public void PostLoad()
    {
        if (storyfragments == null)
        {
            
            InitStory();
        }
            
    }
   
}
