/*
 * Backs one material choice: it hands UIManager a material or a resource name, and its locked
 * state is just whether the lock icon is active.
 */
using UnityEngine;
using UnityEngine.UI;

public enum UIMaterialUnlock
{
	NONE,
	LEVEL,
	RPM
};

public class UIMaterialButton : MonoBehaviour
{
	public int id;
	public Image lockIcon;
	public Text lockText;

	public string materialResourceName;
	public Material texMaterial;
	public Image texIcon;

	public UIMaterialUnlock unlockCondition;
	public string unlockDescription;
	public float unlockParam;

	// Use this for initialization
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	/// <summary>
	/// Gives the name UIManager writes onto renderer materials, which OnDone matches when saving.
	/// </summary>
	public string GetMaterialName()
	{
		if (texMaterial)
		{
			return texMaterial.name;
		}
		return materialResourceName;
	}

	public bool IsLocked()
	{
		return lockIcon.gameObject.activeSelf;
	}

	/// <summary>
	/// Hiding the icon makes IsLocked return false.
	/// </summary>
	public void Unlock()
	{
		lockIcon.gameObject.SetActive(false);
		lockText.gameObject.SetActive(false);
	}
}
