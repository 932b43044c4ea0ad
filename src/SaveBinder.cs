using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// Lets the save file name only the types a save is made of; any other type in the file stops
/// the read, so a replaced file cannot make the formatter build anything else.
/// </summary>
public class SaveBinder : SerializationBinder {
    static readonly Type[] saveTypes = {
        typeof(List<SaveGame>), typeof(SaveGame), typeof(Stats), typeof(LevelStatus),
        typeof(List<TimeEntry>), typeof(TimeEntry), typeof(Lore), typeof(SubLore),
    };

    public override Type BindToType(string assemblyName, string typeName) {
        foreach (Type t in saveTypes) {
            if (t.FullName == typeName) {
                return t;
            }
        }
        throw new SerializationException("The save file holds a type it may not: " + typeName);
    }
}
