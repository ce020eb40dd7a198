/*
 * Builds bare parts with a renderer, box collider, PrepRigidbody and Disassemble, then drives
 * Disassemble, TouchAnim, SelfDestruct, Bomb and CollisionSound through public calls and sent
 * messages. Time moves forward only through Engine.Step and Engine.Run. Each test checks what can
 * be seen afterwards: position, rotation, state, colour, rigidbodies, particle systems and audio
 * sources. PartListener keeps the messages a part sends, in the order they arrive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Records what a disassembling part tells its listeners.
/// </summary>
public class PartListener : MonoBehaviour
{
	/// <summary>
	/// The messages arrive in order, so a test can compare the whole sequence at once.
	/// </summary>
	public readonly List<string> heard = new List<string>();

	void OnLinkedDisassemble(DisassembleState state)
	{
		// The state is stored by its enum name, for example "InProgress".
		heard.Add(state.ToString());
	}

	void OnDragStop()
	{
		heard.Add("DragStop");
	}
}

/// <summary>
/// The disassembly toolkit (Disassemble, TouchAnim, SelfDestruct, Bomb, CollisionSound) as a caller
/// uses it, on parts built for each test in an empty world.
/// </summary>
public class ToolkitTests : GameTest
{
	public ToolkitTests() : base(false)
	{
	}

	/// <summary>
	/// size scales the box collider the same way on every axis, so 0.1 makes the small pebble and 2
	/// makes the large body in the sound test.
	/// </summary>
	private static Disassemble Part(string name, Vector3 position, float size = 1f)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<Renderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
		go.AddComponent<BoxCollider>().size = size * Vector3.one;
		go.AddComponent<PrepRigidbody>();
		return go.AddComponent<Disassemble>();
	}

	/// <summary>
	/// Each bomb gets power 1000 and one explosion effect that starts inactive; explosionDelay
	/// becomes that effect's delay.
	/// </summary>
	private static Bomb MakeBomb(float explosionDelay = 0f)
	{
		Bomb bomb = new GameObject("Bomb").AddComponent<Bomb>();
		bomb.power = 1000f;
		GameObject explosion = new GameObject("Explosion");
		explosion.AddComponent<ParticleSystem>();
		explosion.SetActive(false);
		bomb.bombExplosions = new[] { new BombExplosion { explosion = explosion, delay = explosionDelay } };
		return bomb;
	}

	private static AudioClip Clip(string name)
	{
		// 44100 samples at 44100 Hz make a one-second mono clip, which is why a wait of 1.1 s
		// frees every playing source.
		return AudioClip.Create(name, 44100, 1, 44100, false);
	}

	[Fact]
	public void ASelectedPartDraggedToItsLimitComesOffAndTellsItsListeners()
	{
		// The Pin may move at most 1 unit along up. A drag of 0.5 up places it at y 0.5 and counts
		// as in progress, and a drag of 3 up stops it at y 1 and makes it Disassembled.
		Disassemble part = Part("Pin", Vector3.zero);
		part.constrainDirection = Vector3.up;
		part.constrainDistance = 1f;
		TouchAnim anim = part.gameObject.AddComponent<TouchAnim>();
		PartListener listener = new GameObject("Listener").AddComponent<PartListener>();
		part.listeners = new[] { listener.gameObject };
		Disassemble held = Part("Held", new Vector3(5f, 0f, 0f));
		// Held lists Pin as a prerequisite, so Held shows red when selected and refuses to drag
		// until Pin is off.
		held.prerequisites = new[] { part.gameObject };
		TouchAnim heldAnim = held.gameObject.AddComponent<TouchAnim>();
		Engine.Step();
		Renderer renderer = part.GetComponent<Renderer>();

		// Before OnSelected, StartDrag fails even on a part that has no prerequisites.
		Assert.False(part.StartDrag(Vector3.zero));
		anim.OnSelected();
		Assert.Equal(Color.green, renderer.material.color);
		heldAnim.OnSelected();
		Assert.Equal(Color.red, held.GetComponent<Renderer>().material.color);
		Assert.False(held.StartDrag(Vector3.zero));

		Vector3 touch = new Vector3(2f, 0f, 0f);
		Assert.True(part.StartDrag(touch));
		part.DoDrag(touch);
		// The extra 1 unit to the right is dropped; only the part of the movement along up moves
		// the Pin.
		part.DoDrag(touch + 0.5f * Vector3.up + Vector3.right);
		Assert.Equal(new Vector3(0f, 0.5f, 0f), part.transform.position);
		Assert.Equal(DisassembleState.InProgress, part.GetDisassembleState());
		part.DoDrag(touch + 3f * Vector3.up);
		Assert.Equal(new Vector3(0f, 1f, 0f), part.transform.position);
		Assert.Equal(DisassembleState.Disassembled, part.GetDisassembleState());
		part.StopDrag();
		// The listener hears both state changes before DragStop, and gravity is switched on once
		// the part is off.
		Assert.Equal(new[] { "InProgress", "Disassembled", "DragStop" }, listener.heard);
		Assert.True(part.GetComponent<Rigidbody>().useGravity);

		anim.OnDeselected();
		Assert.Equal(Color.white, renderer.material.color);
		Assert.True(held.CanDisassemble());
		Assert.True(held.CanDrag());
	}

	[Fact]
	public void ARefreshedMaterialIsShownAndKeepsItsColourThroughSelection()
	{
		Disassemble part = Part("Pin", Vector3.zero);
		TouchAnim anim = part.gameObject.AddComponent<TouchAnim>();
		Engine.Step();
		Renderer renderer = part.GetComponent<Renderer>();
		Material cyan = new Material(Shader.Find("Standard")) { name = "Cyan", color = Color.cyan };
		Material magenta = new Material(Shader.Find("Standard")) { name = "Magenta", color = Color.magenta };

		// A material refreshed while the part is not selected is still shown after a select and
		// deselect cycle.
		anim.RefreshMaterials(0, cyan);
		anim.OnSelected();
		anim.OnDeselected();
		Assert.Equal(Color.cyan, renderer.material.color);

		anim.OnSelected();
		anim.RefreshMaterials(0, magenta);
		// StartsWith is used because the renderer's material is a per-renderer instance whose name
		// can carry a suffix. The new material is already in place while the part is selected, but
		// it stays green until deselected.
		Assert.StartsWith("Magenta", renderer.material.name);
		Assert.Equal(Color.green, renderer.material.color);
		anim.OnDeselected();
		Assert.Equal(Color.magenta, renderer.material.color);
	}

	[Fact]
	public void ATurnLimitedPartComesOffWhenTurnedToItsAngle()
	{
		// The Cap comes off after a 90-degree turn about up. Dragging from (1,0,0) to (1,0,-1)
		// sweeps 45 degrees, which is in progress, and (0,0,-1) reaches 90 degrees.
		Disassemble part = Part("Cap", Vector3.zero);
		part.rotationDirection = Vector3.up;
		part.rotationAngle = 90f;
		part.gameObject.AddComponent<TouchAnim>().OnSelected();
		Engine.Step();

		Assert.True(part.StartDrag(Vector3.right));
		part.DoDrag(Vector3.right);
		part.DoDrag(new Vector3(1f, 0f, -1f));
		Assert.Equal(DisassembleState.InProgress, part.GetDisassembleState());
		Assert.Equal(Quaternion.AngleAxis(45f, Vector3.up) * Vector3.right, part.transform.rotation * Vector3.right);
		part.DoDrag(new Vector3(0f, 0f, -1f));
		Assert.Equal(DisassembleState.Disassembled, part.GetDisassembleState());
	}

	[Fact]
	public void PartsComeOffByThemselvesOnAutoAHardHitOrAFallAndSelfDestruct()
	{
		// After two steps, Auto is off but keeps its Rigidbody, and Falling, placed at y -60 with
		// outOfBoundsDestroy, has been destroyed.
		Disassemble auto = Part("Auto", Vector3.zero);
		auto.autoDisassemble = true;
		auto.gameObject.AddComponent<SelfDestruct>().selfDestructTime = 1f;
		Disassemble hit = Part("Hit", new Vector3(5f, 0f, 0f));
		hit.collisionThreshold = 5f;
		Disassemble falling = Part("Falling", new Vector3(0f, -60f, 0f));
		falling.outOfBoundsDestroy = true;
		Engine.Step(2);
		Assert.Equal(DisassembleState.Disassembled, auto.GetDisassembleState());
		Assert.True(auto.GetComponent<Rigidbody>());
		Assert.True(falling == null);

		Collider collider = hit.GetComponent<Collider>();
		// A relative speed of 3 is below Hit's threshold of 5 and leaves it assembled, while a
		// speed of 8 knocks it off.
		Collision soft = new Collision { relativeVelocity = new Vector3(3f, 0f, 0f), contacts = new[] { new ContactPoint { thisCollider = collider } } };
		hit.gameObject.SendMessage("OnCollisionEnter", soft);
		Assert.Equal(DisassembleState.Assembled, hit.GetDisassembleState());
		Collision hard = new Collision { relativeVelocity = new Vector3(8f, 0f, 0f), contacts = soft.contacts };
		hit.gameObject.SendMessage("OnCollisionEnter", hard);
		Assert.Equal(DisassembleState.Disassembled, hit.GetDisassembleState());

		// With selfDestructTime 1, Auto still exists after 0.5 s and is gone after another 1 s.
		Engine.Run(0.5f);
		Assert.True(auto);
		Engine.Run(1f);
		Assert.True(auto == null);
	}

	[Fact]
	public void ABombBlowsOffThePartsInItsRadiusOnly()
	{
		// Near sits 1 unit from the bomb at the origin and Far sits 20 units away. Only Near is
		// knocked off, and it flies off along positive x, away from the bomb. Far gets no
		// Rigidbody, the bomb destroys itself, and one explosion effect is left.
		Disassemble near = Part("Near", new Vector3(1f, 0f, 0f));
		Disassemble far = Part("Far", new Vector3(20f, 0f, 0f));
		Bomb bomb = MakeBomb();
		Engine.Step();
		bomb.gameObject.SendMessage("OnBomb");
		Engine.Step();

		Assert.Equal(DisassembleState.Disassembled, near.GetDisassembleState());
		Assert.True(near.GetComponent<Rigidbody>().velocity.x > 1f);
		Assert.Equal(DisassembleState.Assembled, far.GetDisassembleState());
		Assert.False(far.GetComponent<Rigidbody>());
		Assert.True(bomb == null);
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
	}

	[Fact]
	public void ABombWithoutEffectsStillGoesOffAndTimedEffectsAreCleared()
	{
		Disassemble part = Part("Part", new Vector3(1f, 0f, 0f));
		Bomb bare = MakeBomb();
		// With no explosion effects and syncExplosion set, the bomb still goes off, removes itself
		// and disassembles the part.
		bare.bombExplosions = new BombExplosion[0];
		bare.syncExplosion = true;
		Bomb timed = MakeBomb();
		timed.emitterDestroyDelay = 2f;
		Engine.Step();
		bare.gameObject.SendMessage("OnBomb");
		Engine.Step();
		Assert.True(bare == null);
		Assert.Equal(DisassembleState.Disassembled, part.GetDisassembleState());

		timed.gameObject.SendMessage("OnBomb");
		Engine.Step();
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
		// emitterDestroyDelay 2 lets the effect stay for the first step and removes it within 2.1
		// s.
		Engine.Run(2.1f);
		Assert.Empty(Object.FindObjectsOfType<ParticleSystem>());
	}

	[Fact]
	public void ATriggerBombWaitsForTheMiddleButtonAndDelaysWait()
	{
		Disassemble part = Part("Part", new Vector3(1f, 0f, 0f));
		Bomb trigger = MakeBomb();
		trigger.bombTrigger = true;
		Engine.Step();
		trigger.gameObject.SendMessage("OnBomb");
		// A trigger bomb does nothing for five steps and goes off on the step where mouse button
		// 2, the middle one, is down.
		Engine.Step(5);
		Assert.Equal(DisassembleState.Assembled, part.GetDisassembleState());
		Input.SetMouseButton(2);
		Engine.Step();
		Assert.Equal(DisassembleState.Disassembled, part.GetDisassembleState());

		Disassemble late = Part("Late", new Vector3(-1f, 0f, 0f));
		Bomb delayed = MakeBomb(1f);
		delayed.bombDelay = 1f;
		Engine.Step();
		delayed.gameObject.SendMessage("OnBomb");
		// bombDelay 1 keeps Late assembled at 0.9 s and has it off by 1.1 s. The effect's own
		// one-second delay adds one more particle system after a further second.
		Engine.Run(0.9f);
		Assert.Equal(DisassembleState.Assembled, late.GetDisassembleState());
		Engine.Run(0.2f);
		Assert.Equal(DisassembleState.Disassembled, late.GetDisassembleState());
		int effects = Object.FindObjectsOfType<ParticleSystem>().Length;
		Engine.Run(1f);
		Assert.Equal(effects + 1, Object.FindObjectsOfType<ParticleSystem>().Length);
	}

	[Fact]
	public void CollisionSoundsGrowWithSpeedSkipSmallObjectsAndChangeWithDisassembly()
	{
		Disassemble body = Part("Body", Vector3.zero, 2f);
		CollisionSound sound = body.gameObject.AddComponent<CollisionSound>();
		sound.collisionSound = Clip("Hit");
		sound.collisionSounds = new[] { Clip("Crack"), Clip("Rattle") };
		GameObject rock = Part("Rock", new Vector3(5f, 0f, 0f)).gameObject;
		GameObject pebble = Part("Pebble", new Vector3(-5f, 0f, 0f), 0.1f).gameObject;
		Engine.Step();
		AudioSource[] pool = Object.FindObjectsOfType<AudioSource>();
		// After one step the sound component has a pool of 8 audio sources, and each playing sound
		// is found by its assigned clip.
		Assert.Equal(8, pool.Length);

		// The 0.1-sized pebble makes no sound even at speed 10.
		sound.PerformCollision(pebble, 10f);
		Assert.DoesNotContain(pool, source => source.clip);
		sound.PerformCollision(rock, 5f);
		AudioSource playing = pool.Single(source => source.clip);
		Assert.Equal("Hit", playing.clip.name);
		// In this test the volume follows speed divided by 10: speed 5 gives 0.5 and speed 8 gives
		// 0.8.
		Assert.Equal(0.5f, playing.volume);
		Assert.True(playing.isPlaying);
		Engine.Run(1.1f);
		Assert.DoesNotContain(pool, source => source.clip);
		sound.PerformCollision(rock, 8f);
		Assert.Equal(0.8f, pool.Single(source => source.clip).volume);

		// InProgress keeps the original clip. The first Disassembled message switches it to Crack,
		// and after three Disassembled messages it is Rattle.
		sound.OnLinkedDisassemble(DisassembleState.InProgress);
		Assert.Equal("Hit", sound.collisionSound.name);
		sound.OnLinkedDisassemble(DisassembleState.Disassembled);
		Assert.Equal("Crack", sound.collisionSound.name);
		sound.OnLinkedDisassemble(DisassembleState.Disassembled);
		sound.OnLinkedDisassemble(DisassembleState.Disassembled);
		Assert.Equal("Rattle", sound.collisionSound.name);
	}
}
