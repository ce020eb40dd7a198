/*
 * Destroys the object once it has stayed disassembled and undragged for more than selfDestructTime
 * seconds.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour {

    public float selfDestructTime;
    Disassemble dis;
    float timer = 0f;

	void Start () {
        dis = GetComponent<Disassemble>();
	}

    void FixedUpdate() {
        if(selfDestructTime > 0f && dis.GetDisassembleState() == DisassembleState.Disassembled && !dis.IsDragging())
        {
            // Zero means the timer has not started; once set, the start time is never cleared.
            if(timer == 0f)
            {
                timer = Time.time;
            }

            if(Time.time - timer > selfDestructTime)
            {
                Destroy(gameObject);
            }
        }
    }

    
}
