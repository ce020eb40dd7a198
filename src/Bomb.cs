/*
 * Runs a one-shot explosion: after an optional delay it spawns effect prefabs near the bomb, plays
 * a detached sound, collects colliders within the radius, and sends each hit target OnPreExplode
 * and OnExplode. It then destroys itself. Delayed effects, cleanup and sound live on separate
 * helper objects so they outlast the bomb. When bombTrigger is set, the explosion waits for a
 * middle mouse press in Update.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class BombExplosion
{
	public GameObject explosion;
	public float delay;
}

[AddComponentMenu("Objects/Bomb")]
public class Bomb : MonoBehaviour
{
	public float radius = 5f;

	public float power = 10f;

	public float slowMotion = 0.05f;

	public float under = 2f;

	public Vector3 explosionPos;

	public AudioClip bombSoundClip;

	public BombExplosion[] bombExplosions;

	public float emitterDestroyDelay;

	public float bombDelay;

	public float explosionGroundOffset;

	public bool bombTrigger;

	public bool syncExplosion;

	private Collider[] explodingObjects;

	/// <summary>
	/// Must be started as a coroutine; if bombTrigger is still set when the delay ends, the call
	/// ends without exploding.
	/// </summary>
	public IEnumerator OnBomb()
	{

		if (bombDelay > 0f)
		{
			yield return new WaitForSeconds(bombDelay);
		}
		if (bombTrigger)
		{
			yield break;
		}
		else
		{
			explosionPos = base.transform.position;
			explodingObjects = Physics.OverlapSphere(this.explosionPos, this.radius);
			Bomb cleanupBomb = null;
			if (emitterDestroyDelay > 0f)
			{
				// A separate host is used because an Invoke on this object would be lost when the
				// bomb destroys itself at the end.
				cleanupBomb = new GameObject("BombCleanup").AddComponent<Bomb>();
				cleanupBomb.Invoke("OnEmitterDestroy", emitterDestroyDelay);
			}
			GameObject bombExplosionClone = null;
			foreach (BombExplosion a in this.bombExplosions)
			{
				bombExplosionClone = Object.Instantiate<GameObject>(a.explosion, base.transform.position + this.GetGroundOffset(a.explosion), a.explosion.transform.localRotation);
				bombExplosionClone.transform.localScale = a.explosion.transform.lossyScale;
				if (cleanupBomb)
				{
					// The cleanup object takes the effects with it when it is destroyed.
					bombExplosionClone.transform.parent = cleanupBomb.transform;
				}
				if (a.delay > 0f)
				{
					GameObject delayExplosion = new GameObject("Bomb Explosion delay");
					// The coroutine runs on its own helper so that destroying this bomb does not
					// stop it; StartExplosion then destroys the helper.
					delayExplosion.AddComponent<Bomb>().StartCoroutine(StartExplosion(bombExplosionClone, a.delay, delayExplosion));
				}
				else
				{
					bombExplosionClone.SetActive(true);
				}
			}
			if (bombSoundClip)
			{
				// The sound gets its own object because the bomb is destroyed right after; that
				// object is removed once the clip's length has passed.
				GameObject soundGo = new GameObject("Bomb sound");
				AudioSource sound = soundGo.AddComponent<AudioSource>();
				soundGo.transform.position = base.transform.position;
				sound.playOnAwake = false;
				sound.clip = bombSoundClip;
				sound.rolloffMode = AudioRolloffMode.Linear;
				sound.priority = 0;
				sound.spatialBlend = 1f;
				sound.Play();
				Destroy(soundGo, sound.clip.length);
			}
			base.gameObject.transform.parent = null;
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
			{
				r.enabled = false;
			}
			float startTime = Time.realtimeSinceStartup;
			// Only the last spawned effect is used for syncing; with an empty explosion list there
			// is none and nothing is synced.
			ParticleSystem bombExplosionSystem = bombExplosionClone ? bombExplosionClone.GetComponent<ParticleSystem>() : null;
			// With sync on, each collider advances the last effect by an equal share of its
			// duration: with duration 2 and 4 colliders, the calls use 0, 0.5, 1 and 1.5 seconds.
			int synct = 0;
			foreach (Collider ex in this.explodingObjects)
			{
				// Colliders that Unity reports as destroyed get no messages but still count toward
				// the sync.
				if (!ex)
				{
					if (this.syncExplosion && bombExplosionSystem)
					{
						bombExplosionSystem.Simulate(bombExplosionSystem.main.duration * synct / this.explodingObjects.Length);
						synct++;
					}
				}
				else
				{
					// Targets without their own Disassemble use the collider's parent, which is
					// null for a root object, so no message is sent.
					Transform hitTargetObject = Bomb.FindHitTargetTransform(ex.transform);
					if (hitTargetObject)
					{
						hitTargetObject.gameObject.SendMessage("OnPreExplode", this.explodingObjects, SendMessageOptions.DontRequireReceiver);
						hitTargetObject.gameObject.SendMessage("OnExplode", this, SendMessageOptions.DontRequireReceiver);
					}
					if (this.syncExplosion && bombExplosionSystem)
					{
						bombExplosionSystem.Simulate(bombExplosionSystem.main.duration * synct / this.explodingObjects.Length);
						synct++;
					}
				}
			}
			float endTime = Time.realtimeSinceStartup;
			print("Total explosion " + 1000f * (endTime - startTime) + " ms");
			Destroy(base.gameObject);
			yield break;
		}
	}

	public void OnEmitterDestroy()
	{
		Object.Destroy(base.gameObject);
	}

	public static Transform FindHitTargetTransform(Transform colliderTrans)
	{
		Disassemble dis = colliderTrans.GetComponent<Disassemble>();
		Transform result = colliderTrans;
		if (!dis)
		{
			result = colliderTrans.parent;
		}
		return result;
	}

	protected void Update()
	{
		if (this.bombTrigger && Input.GetMouseButton(2))
		{
			this.bombTrigger = false;
			base.StartCoroutine(OnBomb());
		}
	}

	/// <summary>
	/// Lifts the effect by its prefab's distance from the bomb, plus enough to keep it
	/// explosionGroundOffset above ground found by a downward ray on layer mask 4. With no hit, the
	/// distance stays infinite and adds nothing. For example, an offset of 1, ground 0.3 below and
	/// a prefab 2 away give a lift of 2.7.
	/// </summary>
	private Vector3 GetGroundOffset(GameObject bombExplosion)
	{
		RaycastHit info;
		float groundDistance = float.PositiveInfinity;
		if (Physics.Raycast(base.transform.position, -Vector3.up, out info, float.PositiveInfinity, 4))
		{
			groundDistance = info.distance;
		}
		print("bomb ground distance: " + groundDistance);
		if (groundDistance < this.explosionGroundOffset)
		{
			groundDistance = this.explosionGroundOffset - groundDistance;
		}
		else
		{
			groundDistance = 0f;
		}
		return (Vector3.Distance(bombExplosion.transform.position, base.transform.position) + groundDistance) * Vector3.up;
	}

	private static IEnumerator StartExplosion(GameObject bombGo, float delay, GameObject helper)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		bombGo.SetActive(true);
		Object.Destroy(helper);
	}
}
