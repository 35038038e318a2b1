// Stand-in for the Lean Touch input asset (not Lean Touch): the host feeds it taps, drags and pinches
// as a phone's touch screen would, and it hands them to the callbacks the game sets.
using System;
using UnityEngine;

namespace Lean {
    public class LeanFinger {
        public Vector2 ScreenPosition;
        public bool IsOverGui;
    }

    public static class LeanTouch {
        public static Action<LeanFinger> OnFingerTap;
        public static Action<Vector2> OnDrag;
        // 1 when no pinch is under way
        public static float PinchScale = 1f;
        public static Vector2 DragDelta;

        public static void MoveObject(Transform transform, Vector2 delta, Camera camera) {
            Transform view = (camera ? camera : Camera.main).transform;
            transform.position += view.right * delta.x * 0.1f + view.up * delta.y * 0.1f;
        }

        // a tap on a button is over the GUI
        public static void Tap(Vector2 screenPosition, bool overGui = false) {
            Input.mousePosition = screenPosition;
            if (OnFingerTap != null) OnFingerTap(new LeanFinger { ScreenPosition = screenPosition, IsOverGui = overGui });
        }

        public static void Drag(Vector2 delta) {
            DragDelta = delta;
            if (OnDrag != null) OnDrag(delta);
            DragDelta = Vector2.zero;
        }
    }
}
