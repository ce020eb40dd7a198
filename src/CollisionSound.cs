/*
 * Plays impact sounds through a static pool of eight audio objects shared by every instance, and
 * caps each clip name at two simultaneous plays. A collision is voiced only if it is hard enough
 * and the other object is not far smaller. Size is measured by the summed collider bounds of each
 * object's outermost Disassemble ancestor. Disassembly events step the clip through
 * collisionSounds.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CollisionInfo
{
	public GameObject audioSource;

	public GameObject source;
}

public class CollisionSound : MonoBehaviour
{
	private static int maxSounds = 8;

	private static int maxPerSound = 2;

	public AudioClip collisionSound;

	public AudioClip[] collisionSounds;

	public AudioRolloffMode collisionRolloffMode = AudioRolloffMode.Linear;

	public float colliderSizeThreshold = 0.1f;

	private int collisionIndex;

	private static CollisionInfo[] audioSources;

	private bool isColliding;

	/// <summary>
	/// The first instance creates the pool; later ones recreate any slot whose audio object was
	/// destroyed.
	/// </summary>
	protected void Start()
	{
		if (audioSources == null)
		{
			audioSources = new CollisionInfo[maxSounds];
		}
		for (int j = 0; j < maxSounds; j++)
		{
			if (audioSources[j] == null)
			{
				audioSources[j] = new CollisionInfo();
			}
			if (audioSources[j].audioSource == null)
			{
				audioSources[j].audioSource = new GameObject("Collision sound");
				AudioSource src = audioSources[j].audioSource.AddComponent<AudioSource>();
				src.playOnAwake = false;
				src.spatialBlend = 1f;
				src.priority = 0;
				src.rolloffMode = AudioRolloffMode.Linear;
			}
		}
	}

	public void OnLinkedDisassemble(DisassembleState distate)
	{
		OnChangeCollisionSound(distate);
	}

	public void OnChangeCollisionSound(DisassembleState distate)
	{
		// Each Disassembled event advances one clip; after the last clip, further events keep it.
		if (distate == DisassembleState.Disassembled && this.collisionIndex < this.collisionSounds.Length)
		{
			this.collisionSound = this.collisionSounds[this.collisionIndex];
			this.collisionIndex++;
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		StartCoroutine(DoCollision(collision.collider.gameObject, collision.relativeVelocity.magnitude));
	}

	public void PerformCollision(GameObject colliderGameObject, float hitmag)
	{
		StartCoroutine(DoCollision(colliderGameObject, hitmag));
	}

	protected IEnumerator DoCollision(GameObject colliderGameObject, float hitmag)
	{
		// isColliding lets this instance voice only one collision at a time; hit magnitudes of 1
		// or less are silent.
		if (!this.isColliding && this.collisionSound && hitmag > 1f && this.enabled)
		{
			float myVolume = CalculateVolume(base.gameObject);
			float theirVolume = CalculateVolume(colliderGameObject);
			// With the default threshold 0.1 and an own volume of 10, any other object under a
			// volume of 1 is ignored.
			if (!(theirVolume < this.colliderSizeThreshold * myVolume))
			{
				this.isColliding = true;
				int soundCount = 0;
				for (int i = 0; i < maxSounds; i++)
				{
					// A slot whose owner is null is freed here. This also covers owners destroyed
					// mid-wait, whose coroutine ends before it can release the slot.
					if (audioSources[i].source == null)
					{
						audioSources[i].audioSource.name = "Collision sound";
						audioSources[i].audioSource.GetComponent<AudioSource>().clip = null;
					}
					// Slots already playing this clip are counted, so no clip takes more than maxPerSound.
					if (audioSources[i].audioSource.GetComponent<AudioSource>().clip && audioSources[i].audioSource.GetComponent<AudioSource>().clip.name == this.collisionSound.name)
					{
						soundCount++;
					}
				}
				GameObject go = null;
				AudioSource audiosrc = null;
				CollisionInfo collInfo = null;
				for (int i = 0; i < maxSounds; i++)
				{
					if (audioSources[i].audioSource.GetComponent<AudioSource>().clip == null)
					{
						go = audioSources[i].audioSource;
						audiosrc = audioSources[i].audioSource.GetComponent<AudioSource>();
						collInfo = audioSources[i];
						break;
					}
				}
				// If no slot is free or this clip is already at its cap, nothing plays.
				if (go && audiosrc && soundCount < maxPerSound)
				{
					go.name = "Collision sound " + base.name;
					go.transform.position = base.transform.position;
					collInfo.source = base.gameObject;
					audiosrc.clip = this.collisionSound;
					// Volume scales with the hit magnitude: a magnitude of 5 gives 0.5.
					audiosrc.volume = hitmag / 10f;
					audiosrc.rolloffMode = this.collisionRolloffMode;
					audiosrc.Play();
					yield return new WaitForSeconds(this.collisionSound.length);
					audiosrc.clip = null;
					go.name = "Collision sound";
					collInfo.source = null;
				}
				this.isColliding = false;
			}
		}
	}

	/// <summary>
	/// Climbs while parents carry Disassemble, then sums the axis-aligned bound volumes of all
	/// colliders below that object; overlapping colliders are counted twice.
	/// </summary>
	private static float CalculateVolume(GameObject gm)
	{
		GameObject outermostDisassemble = gm;
		Transform disParent = gm.transform.parent;
		while (disParent)
		{
			Disassemble dParent = disParent.GetComponent<Disassemble>();
			if (dParent)
			{
				outermostDisassemble = disParent.gameObject;
				disParent = outermostDisassemble.transform.parent;
				continue;
			}
			break;
		}
		Collider[] colliders = outermostDisassemble.GetComponentsInChildren<Collider>();
		float volume = 0f;
		foreach (Collider coll in colliders)
		{
			volume += coll.bounds.size.x * coll.bounds.size.y * coll.bounds.size.z;
		}
		return volume;
	}
}
