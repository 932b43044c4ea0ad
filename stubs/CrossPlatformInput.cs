// Stand-in for the standard-assets input class (UnityStandardAssets.CrossPlatformInput):
// "Zoom" is the scroll wheel, "Mouse X" and "Mouse Y" the mouse movement of the frame.
// The standard assets cannot be had here.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput {
    public static class CrossPlatformInputManager {
        public static float GetAxis(string name) {
            switch (name) {
                case "Zoom": return Input.mouseScrollDelta.y;
                case "Mouse X": return Input.mouseDelta.x;
                case "Mouse Y": return Input.mouseDelta.y;
            }
            return 0f;
        }
    }
}
