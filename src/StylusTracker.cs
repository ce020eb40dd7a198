using UnityEngine;

// This class will track interactions made by a stylus and will determine
// when we should select an object, based on a floating point tap count

public class StylusTracker
{
    /// <summary>
    /// All state is static, so there is one shared tracker for the whole app. It turns left
    /// mouse-button events into touch-like phases and tap counts.
    /// </summary>
    private static Vector2 touchBeganPos = Vector2.zero;
    private static Vector2 touchEndedPos = Vector2.zero;
    private static Vector2 tapPos1 = Vector2.zero;

    private static float touchBeganTime = 0.0f;
    private static float touchEndedTime = 0.0f;
    private static float lastTouchEndedTime = 0.0f;

    private static int tapCount = 0;
    private static float tapTime1 = 0.0f;

    /// <summary>
    /// 0 waits for a press and 1 waits for the release.
    /// </summary>
    private static int trackingState = 0;
    private static int lastUpdateFrame = 0;

    static public TouchPhase touchPhase = TouchPhase.Canceled;
    
    static public int GetTapCount() {
        return tapCount;
    }

    // Only return drag phase when a mouse button is pressed
    static public bool IsValidTouchPhase() {
        return (touchPhase != TouchPhase.Canceled);
    }

    static public void Reset() {
        tapCount = 0;
        touchPhase = TouchPhase.Canceled;
    }

    /// <summary>
    /// Reads Event.current, so this only advances when called while an event is being processed. On
    /// IPhonePlayer it returns at once and the state is left unchanged.
    /// </summary>
    static public void UpdateTapCount(float scale) {
        // Spoof a touch delegate on the iPhone simulator
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return;
        
        // Convert drag over to stationary
		if (touchPhase == TouchPhase.Ended && Time.frameCount > lastUpdateFrame)
            touchPhase = TouchPhase.Canceled;
        
        // Began and Ended last one frame, as with a real touch. On a later frame they become
        // Stationary and Canceled.
        if (touchPhase == TouchPhase.Began && Time.frameCount > lastUpdateFrame)
            touchPhase = TouchPhase.Stationary;

        if (Event.current == null)
            return;

        // Only press, release and drag events advance the state machine. Layout and repaint events
        // pass through.
        if (Event.current.type != EventType.MouseDown && Event.current.type != EventType.MouseUp && Event.current.type != EventType.MouseDrag)
            return;
        
        switch (trackingState) {
            case 0: // Start tap please
                if (Input.touchCount == 0 && Event.current != null && Event.current.type == EventType.MouseDown && Event.current.button == 0) {
                    touchPhase = TouchPhase.Began;
                    // A press more than 0.5 s after the last counted tap restarts the count. For
                    // example, after a tap ending at 1.0 s, a press at 1.3 s continues the count
                    // and a press at 1.6 s resets it.
                    touchBeganTime = Time.realtimeSinceStartup;
                    touchBeganPos = Event.current.mousePosition;
                    
                    // Start new sequence
                    if (touchBeganTime - lastTouchEndedTime > 0.5f)
                        tapCount = 0;
                
                    // Move to ending state
                    trackingState = 1;
                } else {
                    trackingState = 0;
                }
                
                break;
            case 1: // End tap please
                // Only count a tap when mouse is released
                if (Input.touchCount == 0 && Event.current != null && Event.current.type == EventType.MouseUp && Event.current.button == 0) {
                    touchPhase = TouchPhase.Ended;
                    // A release under 0.5 s after the press adds a tap. A longer hold resets the
                    // count to 0.
                    touchEndedTime = Time.realtimeSinceStartup;
                    touchEndedPos = Event.current.mousePosition;
                
                    // Detect tap
                    if (touchEndedTime - touchBeganTime < 0.5f) {
                        lastTouchEndedTime = touchEndedTime;
                        tapCount++;
                    } else {
                        // Start new sequence
                        tapCount = 0;
                    }
                    
                    // Continue to wait for next tap
                    trackingState = 0;
                } else if (Input.touchCount == 0 && Event.current != null && Event.current.type == EventType.MouseDown && Event.current.button == 0) {
                    // Wait for mouse to be released first before move to next touch
                    break;
                } else if (Input.touchCount == 0 && Event.current != null && Event.current.type == EventType.MouseDrag && Input.GetMouseButton(0)) {
                    // Another dragging input
                    touchPhase = TouchPhase.Stationary; 
                } else {
                    // Any other event, such as a different button, ends the touch and goes back to
                    // waiting without counting.
                    touchPhase = TouchPhase.Ended;
                    trackingState = 0;
                }
                    
                break;
        }
        
        // Track to see if we need to convert touch phase
        lastUpdateFrame = Time.frameCount;
    }
}
