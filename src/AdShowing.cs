/*
 * Polls the ad height every frame and sets the animator's AdShowing flag while that height is
 * positive, so the UI can animate around the banner.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdShowing : MonoBehaviour
{
	public int adHeight;

	private Animator animator;
	
	private void Start()
	{
		this.animator = base.GetComponent<Animator>();
	}

	private void Update()
	{
		this.adHeight = AdAdapter.GetAdMobHeight(GameManager.GetInstance().GetShowAds());
		if (this.adHeight > 0)
		{
			this.animator.SetBool("AdShowing", true);
		}
		else
		{
			this.animator.SetBool("AdShowing", false);
		}
	}
}
