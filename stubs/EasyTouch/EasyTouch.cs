// Stand-in for Easy Touch 5 (HedgehogTeam): the static touch events PlayerController listens to, raised
// from code (Raise) by the host or tests with a Gesture they build; EasyTouch keeps the touches in progress.
// A gesture's picked object is the one set on it, else the 2D collider under its screen position.
using System.Collections.Generic;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public int fingerIndex;
        public int touchCount = 1;
        public Vector2 position;
        public Vector2 startPosition;
        public Vector2 swipeVector;
        public float deltaPinch;
        /// <summary>Set by whoever raises the gesture; otherwise found under the position.</summary>
        public GameObject pickedObject;
        public GameObject pickedUIElement;

        public Vector3 GetTouchToWorldPoint(float z)
        {
            var cam = Camera.main;
            return cam != null ? cam.ScreenToWorldPoint(new Vector3(position.x, position.y, z)) : new Vector3(position.x, position.y, z);
        }

        public GameObject GetCurrentPickedObject(bool isTwoFinger = false)
        {
            if (pickedObject != null) return pickedObject;
            var cam = Camera.main;
            if (cam == null) return null;
            var hit = Physics2D.OverlapPoint(cam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)));
            return hit != null ? hit.gameObject : null;
        }

        public GameObject GetCurrentFirstPickedUIElement(bool isTwoFinger = false) => pickedUIElement;
    }

    public class EasyTouch : MonoBehaviour
    {
        public delegate void TouchStartHandler(Gesture gesture);
        public delegate void TouchDownHandler(Gesture gesture);
        public delegate void TouchUpHandler(Gesture gesture);
        public delegate void SimpleTapHandler(Gesture gesture);
        public delegate void PinchHandler(Gesture gesture);

        public static event TouchStartHandler On_TouchStart;
        public static event TouchDownHandler On_TouchDown;
        public static event TouchUpHandler On_TouchUp;
        public static event SimpleTapHandler On_SimpleTap;
        public static event PinchHandler On_Pinch;

        static readonly Dictionary<int, Gesture> touches = new Dictionary<int, Gesture>();

        public static int GetTouchCount() => touches.Count;

        /// <summary>Forgets the finger's touch in progress.</summary>
        public static void ResetTouch(int fingerIndex) => touches.Remove(fingerIndex);

        public enum EvtType { On_TouchStart, On_TouchDown, On_TouchUp, On_SimpleTap, On_Pinch }

        /// <summary>Raises a touch event as the plug-in would from the device's input.</summary>
        public static void Raise(EvtType evt, Gesture gesture)
        {
            switch (evt)
            {
                case EvtType.On_TouchStart:
                    gesture.startPosition = gesture.position;
                    touches[gesture.fingerIndex] = gesture;
                    gesture.touchCount = touches.Count;
                    On_TouchStart?.Invoke(gesture);
                    break;
                case EvtType.On_TouchDown:
                    if (touches.TryGetValue(gesture.fingerIndex, out var start)) gesture.startPosition = start.startPosition;
                    touches[gesture.fingerIndex] = gesture;
                    gesture.touchCount = touches.Count;
                    On_TouchDown?.Invoke(gesture);
                    break;
                case EvtType.On_TouchUp:
                    gesture.touchCount = touches.Count;
                    touches.Remove(gesture.fingerIndex);
                    On_TouchUp?.Invoke(gesture);
                    break;
                case EvtType.On_SimpleTap: On_SimpleTap?.Invoke(gesture); break;
                case EvtType.On_Pinch: On_Pinch?.Invoke(gesture); break;
            }
        }
    }
}
