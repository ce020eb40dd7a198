/*
 * Drives the main game screen. Each frame it copies GameManager's spins, multiplier, level and RPM
 * into text, and while in play it passes taps to the spinner's Momentum. It also lets the player
 * retexture and recolor the customizable parts. OnDone saves each part's material as a float array
 * keyed by partName, and LoadMaterials restores it at start. When GameManager reports a higher
 * level, OnLevelUp blows up the spinner and freezes the labels. Four seconds later Reborn unlocks
 * level-gated material buttons and shows an unlock panel or an interstitial ad.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class UIManager : MonoBehaviour
{
	public GameObject swipeTextPanel;
	public Text currentTargetText;
	public Text levelText;
	public Text multiplierText;
	public Text spinsText;
	public Text rpmText;
	public Slider levelProgress;
	public GameObject bottomPanel;
	public GameObject customizeTexPanel;
	public GameObject unlockedPanel;
	public GameObject dialogPanel;
	public Text dialogTitle;
	public Text dialogText;
	public ReflectionProbe reflection;
	public Scrollbar metallicBar;
	public Scrollbar smoothnessBar;
	public Scrollbar redBar;
	public Scrollbar greenBar;
	public Scrollbar blueBar;
	public GameObject spinnerPrefab;
	public GameObject bombPrefab;
	public AudioClip levelUpClip;
	public AudioClip lockedMaterialClip;
	public UIMaterialButton currentMat;
	public UICustomizable[] targets;
	public AdAdapter adAdapter;

	private GameObject currentTarget;
	/// <summary>
	/// Starts at -1 so that the first OnSelectTarget call, made from Start, lands on index 0.
	/// </summary>
	private int currentTargetIndex = -1; 
	/// <summary>
	/// Set while OnSelectTarget pushes material values into the bars, so OnValueChanged returns
	/// early instead of writing them straight back.
	/// </summary>
	private bool ignoreValue;
	/// <summary>
	/// True from OnLevelUp until Reborn; while it is set, taps are ignored and RefreshScore returns
	/// early.
	/// </summary>
	private bool levelUp;
	/// <summary>
	/// The level on screen lags GameManager's level until RefreshScore sees it rise, and that gap
	/// is how a level-up is detected.
	/// </summary>
	private float currentLevel = 1;
	private bool isPlay;
	private bool isCustomize;
	private bool isShop;
	private Momentum spinnerMomentum;
	private float analyticsPlayStart;
	private float analyticsPlayEnd;

	// Use this for initialization
	void Start()
	{
		spinnerMomentum = spinnerPrefab.GetComponentInChildren<Momentum>();
		// currentLevel must be loaded before RefreshUnlocks, and LoadMaterials must apply saved
		// materials before OnSelectTarget copies the first target's values into the bars.
		currentLevel = GameManager.GetInstance().GetLevel();
		RefreshScore();
		RefreshUnlocks();
		LoadMaterials();
		OnSelectTarget();
		RefreshShowAds();
	}

	/// <summary>
	/// Moves cyclically to the next target; with three targets, repeated calls give indices 0, 1,
	/// 2, 0.
	/// </summary>
	public void OnSelectTarget()
	{
		if (targets != null && targets.Length > 0)
		{
			currentTargetIndex++;
			if (currentTargetIndex >= targets.Length)
			{
				currentTargetIndex = 0;
			}
			currentTarget = targets[currentTargetIndex].gameObject;
			currentTargetText.text = targets[currentTargetIndex].partName;
			Renderer renderer = currentTarget.GetComponent<Renderer>();
			ignoreValue = true;
			metallicBar.value = renderer.material.GetFloat("_Metallic");
			smoothnessBar.value = renderer.material.GetFloat("_Glossiness");
			redBar.value = renderer.material.color.r;
			greenBar.value = renderer.material.color.g;
			blueBar.value = renderer.material.color.b;
			ignoreValue = false;
			Analytics.CustomEvent("SelectTarget", new Dictionary<string, object>
		    {
		        {"target", currentTarget.name}
		    });
		}
	}

	public void OnPlay()
	{
		isPlay = true;
	}

	/// <summary>
	/// Taps reach the spinner only in play mode and only when no level-up, customize or shop screen
	/// is active.
	/// </summary>
	public void OnTap(int tapCount)
	{
		if (!isPlay) 
		{
			return;
		}
		if (levelUp)
		{
			return;
		}
		if (isCustomize)
		{
			return;
		}
		if (isShop) 
		{
			return;
		}
		swipeTextPanel.GetComponent<Animator>().SetTrigger("OnTap");
		rpmText.GetComponent<Animator>().SetTrigger("OnTap");
		// The tap sound restarts only once it has finished, so rapid taps don't cut it off.
		if (!GetComponent<AudioSource>().isPlaying)
		{
			GetComponent<AudioSource>().Play();
		}
		spinnerMomentum.OnTap(tapCount);
	}

	public void OnCustomize()
	{
		isCustomize = true;
		Analytics.CustomEvent("Customize");
	}

	public void OnShop()
	{
		isShop = true;
		Analytics.CustomEvent("Shop");
	}

	/// <summary>
	/// Leaves customize mode and saves every target's material choice.
	/// </summary>
	public void OnDone()
	{
		UIMaterialButton[] umbs = customizeTexPanel.GetComponentsInChildren<UIMaterialButton>();
		isCustomize = false;
		// store materials per target
		foreach (UICustomizable target in targets)
		{
			// Falls back to button 0 when no button's material name matches the renderer's
			// material.
			int current = 0;
			Material targetMat = target.GetComponent<Renderer>().material;
			for (int i = 0; i < umbs.Length; i++)
			{
				if (targetMat.name == umbs[i].GetMaterialName())
				{
					current = i;
					break;
				}
			}
			// Saved layout is seven floats: button index, metallic, glossiness, then r, g, b, a;
			// LoadMaterials reads the same positions. The index follows the
			// GetComponentsInChildren order, so reordering the buttons changes which material a
			// save restores.
			PlayerPrefsX.SetFloatArray (target.partName, new float[]{
				current,
				targetMat.GetFloat("_Metallic"),
				targetMat.GetFloat("_Glossiness"),
				targetMat.color.r,
				targetMat.color.g,
				targetMat.color.b,
				targetMat.color.a,
			});
		}
	}

	public void OnShopDone()
	{
		isShop = false;
	}

	public void LoadMaterials()
	{
		UIMaterialButton[] umbs = customizeTexPanel.GetComponentsInChildren<UIMaterialButton>();
		// load materials per target
		foreach (UICustomizable target in targets)
		{
			float[] prefs = PlayerPrefsX.GetFloatArray(target.partName);
			// GetFloatArray yields an empty array for a part never saved, leaving that part's
			// default material.
			if (prefs.Length > 0)
			{
				UIMaterialButton current = umbs[(int)prefs[0]];
				Material mat = current.texMaterial;
				if (mat == null)
				{
					mat = Resources.Load<Material>(current.materialResourceName);
					if (mat == null)
					{
						Debug.LogError("Failed to load material: " + current.materialResourceName);
						continue;
					}
				}
				Renderer renderer = target.GetComponent<Renderer>();
				// The instance material is renamed to the source name so OnDone's name match can
				// find the button again.
				renderer.material.name = mat.name;
				renderer.material.CopyPropertiesFromMaterial(mat);
				// Scales component-wise, for example part texScale (2, 1) times material scale
				// (0.5, 0.5) gives (1, 0.5).
				renderer.material.mainTextureScale = Vector2.Scale(target.texScale, mat.mainTextureScale);
				renderer.material.SetFloat("_Metallic", prefs[1]);
				renderer.material.SetFloat("_Glossiness", prefs[2]);
				Color color = new Color (prefs[3], prefs[4], prefs[5], prefs[6]);
				renderer.material.color = color;
			}
		}
		reflection.RenderProbe();
	}

	/// <summary>
	/// Unlocks every still-locked button whose LEVEL condition is met and returns just those newly
	/// unlocked; buttons with an RPM condition are left alone.
	/// </summary>
	public List<UIMaterialButton> RefreshUnlocks()
	{
		List<UIMaterialButton> unlocks = new List<UIMaterialButton>();
		UIMaterialButton[] umbs = customizeTexPanel.GetComponentsInChildren<UIMaterialButton>();
		foreach (UIMaterialButton umb in umbs)
		{
			if (umb.IsLocked() && umb.unlockCondition==UIMaterialUnlock.LEVEL && currentLevel>=umb.unlockParam)
			{
				umb.Unlock();
				unlocks.Add(umb);
			}
		}
		return unlocks;
	}

	public void RefreshScore()
	{
		if (levelUp) 
		{
			return;
		}

		ulong spins = GameManager.GetInstance ().GetSpins ();
		float multiplier = GameManager.GetInstance ().GetMultiplier ();
		float level = GameManager.GetInstance ().GetLevel ();
		long rpm = GameManager.GetInstance ().GetRpm ();
		// Example: currentLevel 3 and GameManager level 4 call OnLevelUp(4), which sets levelUp.
		// On this frame only spins and RPM still refresh, and later frames return early until
		// Reborn.
		if (level > currentLevel)
		{
			OnLevelUp(level);
		}
		spinsText.text = string.Format ("{0:n0}", spins);
		if (!levelUp)
		{
			multiplierText.text = "B O O S T : " + string.Format ("{0:F2}", multiplier) + " X";
		}
		if (!levelUp)
		{
			levelText.text = "L E V E L : " + string.Format ("{0:n0}", (int)currentLevel);
		}
		rpmText.text = "R P M : " + string.Format ("{0:n0}" , rpm);
		if (!levelUp)
		{
			levelProgress.value = GameManager.GetInstance ().GetLevelProgress ();
		}
	}

	/// <summary>
	/// An unlocked button applies its material to the current target, loading it from Resources if
	/// none is assigned; a locked one only plays the locked sound.
	/// </summary>
	public void OnMaterialButton(UIMaterialButton umb)
	{
		Material mat = umb.texMaterial;
		if (!umb.IsLocked())
		{
			currentMat = umb;
			if (mat == null)
			{
				mat = Resources.Load<Material>(umb.materialResourceName);
				if (mat == null)
				{
					Debug.LogError("Failed to load material: " + umb.materialResourceName);
					return;
				}
			}
			currentTarget.GetComponent<Renderer>().material.name = mat.name;
			currentTarget.GetComponent<Renderer>().material.CopyPropertiesFromMaterial(mat);
			currentTarget.GetComponent<Renderer>().material.mainTextureScale = Vector2.Scale(currentTarget.GetComponent<UICustomizable>().texScale, mat.mainTextureScale);
			// reload current target (meh)
			currentTargetIndex--;
			OnSelectTarget();
			reflection.RenderProbe();
		}
		else
		{
			GetComponent<AudioSource>().PlayOneShot(lockedMaterialClip);
		}
		// The analytics event is sent only if a material was resolved.
		if (mat)
		{
			Analytics.CustomEvent("MaterialButton", new Dictionary<string, object>
		    {
		        {"material", mat.name},
				{"locked", umb.IsLocked()}
		    });
		}
	}

	/// <summary>
	/// Copies the five bar values into the current target's material and re-renders the reflection
	/// probe.
	/// </summary>
	public void OnValueChanged()
	{
		if (ignoreValue)
		{
			return;
		}
		Renderer renderer = currentTarget.GetComponent<Renderer>();
		renderer.material.SetFloat("_Metallic", metallicBar.value);
		renderer.material.SetFloat("_Glossiness", smoothnessBar.value);
		// This three-argument Color sets alpha to 1.
		Color color = new Color(redBar.value, greenBar.value, blueBar.value);
		renderer.material.color = color;
		reflection.RenderProbe();
	}
	
	public void OnUnlockDone()
	{
		if (adAdapter)
		{
			AdAdapter.ShowInterstitial();
		}
	}

	/// <summary>
	/// These handlers are iterators and do nothing unless started as coroutines; in the editor they
	/// wait two seconds first.
	/// </summary>
	public IEnumerator OnPurchaseSuccess(string productId)
	{
		if (Application.isEditor)
		{
			yield return new WaitForSeconds(2f);
		}
		GameManager.GetInstance ().SetShowAds(false);
		RefreshShowAds();
	}

	public IEnumerator OnPurchaseFailed(string error)
	{
		if (Application.isEditor)
		{
			yield return new WaitForSeconds(2f);
		}
		dialogTitle.text = "E R R O R";
		dialogText.text = error;
		dialogPanel.GetComponent<Animator>().SetTrigger("OnDialogShow");
		Analytics.CustomEvent("PurchaseFailed", new Dictionary<string, object>
	    {
	        {"error", error}
	    });
	}

	// Update is called once per frame
	void Update () 
	{
		TouchTracker.UpdateTapCount(1);
		RefreshScore();
		// Escape saves and quits only when neither the shop nor the customize screen is open.
		if (Input.GetKeyUp(KeyCode.Escape) && !isShop && !isCustomize) 
		{
			GameManager.GetInstance ().SaveData ();
			Application.Quit ();
		}
	}

	public void Screenshot()
	{
		print("screenshot");
		Application.CaptureScreenshot("Screenshot.png", 2);
	}

	/// <summary>
	/// When ads are off, the AdAdapter component is destroyed and the field nulled, so every later
	/// adAdapter check skips ads.
	/// </summary>
	private void RefreshShowAds()
	{
		if (adAdapter)
		{
			if (GameManager.GetInstance().GetShowAds())
			{
				adAdapter.gameObject.SetActive(true);
			}
			else
			{
				Destroy(adAdapter);
				adAdapter = null;
			}
		}
	}

	/// <summary>
	/// Crashes the current spinner and hides it, leaving a fresh clone in its place, then spawns a
	/// bomb.
	/// </summary>
	private void OnLevelUp(float level)
	{
		levelUp = true;
		currentLevel = level;

		spinnerMomentum.OnLinkedCrash(null);
		GameObject newSpinnerPrefab = Instantiate(spinnerPrefab);
		spinnerPrefab.SetActive(false);
		GameObject bomb = Instantiate(bombPrefab);
		bomb.SendMessage("OnBomb", SendMessageOptions.DontRequireReceiver);
		// Reborn is invoked by its name as a string, so renaming that method silently breaks the
		// level-up recovery.
		Invoke ("Reborn", 4f);
	}

	/// <summary>
	/// Shows the original spinner again and clears levelUp so score refresh resumes.
	/// </summary>
	private void Reborn()
	{
		spinnerPrefab.SetActive (true);
		levelText.GetComponent<Animator> ().SetTrigger ("OnLevelUp");
		multiplierText.GetComponent<Animator> ().SetTrigger ("OnLevelUp");
		GetComponent<AudioSource> ().PlayOneShot (levelUpClip);
		levelUp = false;

		List<UIMaterialButton> unlocks = RefreshUnlocks();
		if (unlocks.Count > 0)
		{
			// Every newly unlocked button is written into the same panel, so the last one in the
			// list is what remains displayed.
			foreach (UIMaterialButton unlock in unlocks)
			{
				Transform icon = unlockedPanel.transform.Find("Texture");
				Transform text = unlockedPanel.transform.Find("Text");
				icon.GetComponent<Image>().sprite = unlock.texIcon.sprite;
				if (!string.IsNullOrEmpty(unlock.unlockDescription))
				{
					text.GetComponent<Text>().text = unlock.unlockDescription;
				}
				unlockedPanel.GetComponent<Animator> ().SetTrigger ("OnUnlock");
				GetComponent<AudioSource> ().PlayOneShot (levelUpClip);
			}
		}
		else if (adAdapter)
		{
			AdAdapter.ShowInterstitial();
		}
	}

	protected void OnGUI()
	{
		StylusTracker.UpdateTapCount(1);
	}

	/// <summary>
	/// The play-time clock restarts on every focus message.
	/// </summary>
	protected void OnApplicationFocus()
	{
		analyticsPlayStart = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Saves progress, then reports seconds since the last focus message together with the current
	/// level.
	/// </summary>
	protected void OnApplicationPause() 
	{
		GameManager.GetInstance ().SaveData ();
	
		analyticsPlayEnd = Time.realtimeSinceStartup;
		Analytics.CustomEvent("PlayTime", new Dictionary<string, object>
	    {
	        {"time", analyticsPlayEnd - analyticsPlayStart},
			{"level", currentLevel}
	    });
	}
		
}
