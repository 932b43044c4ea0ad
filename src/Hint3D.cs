using UnityEngine;

/// <summary>
/// A message in the world with up to two options, shown from the string table while it is
/// requested and for a little while after, then hidden.
/// </summary>
public class Hint3D : MonoBehaviour {
    public TextMesh text;
    public float linger = 3f;

    float shownFor = -1f;

    public void Request(Cell cell, string msg, string option1, string option2) {
        string s = StringTable.Get(msg);
        if (option1 != null) {
            s += "\n" + StringTable.Get(option1);
        }
        if (option2 != null) {
            s += "\n" + StringTable.Get(option2);
        }
        text.text = s;
        shownFor = 0f;
    }

    void Update() {
        if (shownFor < 0f) {
            return;
        }
        shownFor += Time.unscaledDeltaTime;
        if (shownFor > linger) {
            shownFor = -1f;
            text.text = "";
        }
    }
}
