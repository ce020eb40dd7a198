using UnityEngine;

// This class will track interactions made by a touch and will determine
// when we should select an object, based on a floating point tap count
public class TouchTracker {
    /// <summary>
    /// All state is static, so there is one shared tracker that counts single-finger taps.
    /// </summary>
    private static Vector2 touchBeganPos = Vector2.zero;
    private static Vector2 touchEndedPos = Vector2.zero;
    private static Vector2 tapPos1 = Vector2.zero;

    private static float touchBeganTime = 0.0f;
    private static float touchEndedTime = 0.0f;
    private static float lastTouchEndedTime = 0.0f;

    private static int tapCount = 0;
    private static float tapTime1 = 0.0f;

    private static int trackingState = 0;
    private static int lastUpdateFrame = 0;
    
    static public int GetTapCount() {
        return tapCount;
    }
    
    static public int GetTapCount(Touch mainTouch) {
        return tapCount;
    }
    
    static public void Reset() {
        tapCount = 0;
    }

    static public void UpdateTapCount(float scale) {
        // Advances at most once per frame, even if called several times in that frame.
        if (lastUpdateFrame == Time.frameCount) {
            return;
        }
        
        switch (trackingState) {
            case 0: // Start tap please
                // Zero fingers or several fingers drops any press in progress and waits again.
                if (Input.touchCount == 1) {
                    if (Input.GetTouch(0).phase == TouchPhase.Began) {
                        // A press more than 0.5 s after the last counted tap restarts the count.
                        touchBeganTime = Time.realtimeSinceStartup;
                        touchBeganPos = Input.GetTouch(0).position;
                    
                        // Start new sequence
                        if (touchBeganTime - lastTouchEndedTime > 0.5f)
                            tapCount = 0;
                    
                        // Move to ending state
                        trackingState = 1;
                    } else {
                        trackingState = 0;
                    }
                } else {
                    trackingState = 0;
                }
                
                break;
            case 1: // End tap please
                if (Input.touchCount == 1) {
                    if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                        // A release under 0.5 s after the press counts a tap. A longer hold resets
                        // the count.
                        touchEndedTime = Time.realtimeSinceStartup;
                        touchEndedPos = Input.GetTouch(0).position;
                    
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
                    } else if (Input.GetTouch(0).phase == TouchPhase.Canceled) {
                        // A cancelled touch returns to waiting without changing the count.
                        trackingState = 0;
                    }
                } else {
                    trackingState = 0;
                }
                    
                break;
        }
        
        // Track to see if we need to convert touch phase
        lastUpdateFrame = Time.frameCount;
    }
}
