// Stand-in for the input plug-in (Rewired): player 0's actions read the engine's input, mapped as
// the game's design lays out: "Feed Energy" left mouse held, "Drain Energy" right mouse held,
// "Pause" Escape, "Cancel" Backspace, "Select" Return, the menu buttons the arrow keys (+1 up and
// right, -1 down and left). The plug-in cannot be had here.
using UnityEngine;

namespace Rewired {
    public enum ControllerType { Keyboard, Mouse, Joystick }

    public class Controller {
        public ControllerType type;
    }

    public static class ReInput {
        public static readonly PlayerHelper players = new PlayerHelper();
        public class PlayerHelper {
            readonly Player player = new Player();
            public Player GetPlayer(int id) => player;
        }
    }

    public class Player {
        public readonly ControllerHelper controllers = new ControllerHelper();
        public class ControllerHelper {
            readonly Controller mouse = new Controller { type = ControllerType.Mouse };
            readonly Controller keyboard = new Controller { type = ControllerType.Keyboard };
            public Controller GetLastActiveController() => Input.lastMouse ? mouse : keyboard;
        }

        static KeyCode Key(string action) {
            switch (action) {
                case "Feed Energy": return KeyCode.Mouse0;
                case "Drain Energy": return KeyCode.Mouse1;
                case "Pause": return KeyCode.Escape;
                case "Cancel": return KeyCode.Backspace;
                case "Select": return KeyCode.Return;
                case "Menu up button": return KeyCode.UpArrow;
                case "Menu down button": return KeyCode.DownArrow;
                case "Menu right button": return KeyCode.RightArrow;
                case "Menu left button": return KeyCode.LeftArrow;
            }
            return KeyCode.None;
        }
        public bool GetButton(string action) => Input.GetKey(Key(action));
        public bool GetButtonDown(string action) => Input.GetKeyDown(Key(action));
        public float GetAxis(string action) {
            KeyCode k = Key(action);
            if (!Input.GetKey(k)) return 0f;
            return k == KeyCode.DownArrow || k == KeyCode.LeftArrow ? -1f : 1f;
        }
    }
}
