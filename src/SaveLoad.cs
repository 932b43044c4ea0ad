/*
 * Keeps every SaveGame in one static list and writes or reads the whole list as a single binary
 * file under Application.persistentDataPath. AnyValidGames, LogNewBestTime and GetBestTime treat
 * the first entry as the current save, so New or Load must fill the list before those are called.
 * SaveGame.LogBestTime calls Save directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using System.Runtime.Serialization.Formatters.Binary;

public class SaveLoad : MonoBehaviour
{
	public static List<SaveGame> savedGames = new List<SaveGame>();
	
	void Start () 
	{
	
	}

	static public bool AnyValidGames()
	{
		if (savedGames.Count > 0 && savedGames[0].IsActive() == true)
		{
			return true;
		}

		return false;
	}

	static public bool LogNewBestTime(float time, float difficulty, int seed)
    {
        return savedGames[0].LogBestTime(time, difficulty, seed);
    }

    static public float GetBestTime(float difficulty, int seed)
    {
        return savedGames[0].GetBestTime(difficulty, seed);
    }

    static public void Save()
	{
		BinaryFormatter bf = new BinaryFormatter();
		string filePath = Path.Combine(Application.persistentDataPath , "savedGames.annwn");
		// File.Create replaces any earlier file, so each save rewrites all games at once.
		FileStream file = File.Create(filePath);
		bf.Serialize(file, SaveLoad.savedGames);
		file.Close();
	}

	public static void Load()
	{
		// Demo builds never read the file and leave savedGames as it is.
		if (MenuManager.IsDemo())
			return;

        if(File.Exists(Application.persistentDataPath  + "/savedGames.annwn"))
        {
		
			BinaryFormatter bf = new BinaryFormatter();
			// Only the save's own types may be read back.
			bf.Binder = new SaveBinder();

            string persistentPath = Path.Combine(Application.persistentDataPath , "savedGames.annwn");
			FileStream file = File.Open(persistentPath, FileMode.Open);

			// A file that cannot be read is closed, and the games already held are kept.
			try {
			savedGames =(List<SaveGame> )bf.Deserialize(file);
		
		foreach(SaveGame sv in savedGames)
                {
                    // Rebuilds the story grid in any loaded save that lacks one.
                    sv.PostLoad();
                }
			} catch (SerializationException) {
			} finally {
                file.Close();
			}
			}
	}

    public static SaveGame New(int seed)
    {
        SaveGame sv = new SaveGame();
        sv.Init(seed);
            
            // The new save is appended, so it is slot 0 only when the list was empty.
            savedGames.Add(sv);
        return sv;
    }

    /// <summary>
    /// Appends a line to log.txt stamped in the round-trip "O" format, only while
    /// MenuManager.IsShowDemo returns true.
    /// </summary>
    public static void Log(string s)
    {
        if(MenuManager.IsShowDemo())
        {
            string path = Path.Combine(Application.persistentDataPath, "log.txt");
            StreamWriter writer = new StreamWriter(path, true);
            System.DateTime tm = System.DateTime.Now;
            string msg = tm.ToString("O") + ": " + s;
            writer.WriteLine(msg);
            writer.Close();
        }
    }
  
}
