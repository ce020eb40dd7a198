/*
 * Each frame, shows the child boost slots whose boost is running and hides the rest, including
 * inactive children. A slot that becomes visible gets its OnActivated animation trigger.
 */
using UnityEngine;

public class UIBoostsPanel : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        UIBoost[] uiBoosts = GetComponentsInChildren<UIBoost>(true);
        foreach(UIBoost uiBoost in uiBoosts) {
            if (uiBoost == null) continue;

            if (uiBoost.IsStarted()) {
                // The trigger fires only on the change from hidden to shown.
                if (!uiBoost.gameObject.activeSelf) {
                    uiBoost.gameObject.SetActive(true);
                    uiBoost.GetComponent<Animator>().SetTrigger("OnActivated");
                }
            }
            else if (uiBoost.gameObject.activeSelf) {
                uiBoost.gameObject.SetActive(false);
            }
        }
	}
}
