using UnityEngine;

/// <summary>
/// The spinner's spin: taps speed it up, friction slows it to rest, and its turns go to the
/// GameManager as spins.
/// </summary>
public class Momentum : MonoBehaviour
{
	/// <summary>
	/// Rpm added by one tap; a run of quick taps adds this times the run's length.
	/// </summary>
	public float tapRpm = 100f;
	/// <summary>
	/// Rpm lost each second, before the boosts' friction multipliers.
	/// </summary>
	public float friction = 60f;
	public Vector3 axis = Vector3.up;

	private float rpm;
	private float turns;

	public void OnTap(int tapCount)
	{
		rpm += tapRpm * Mathf.Max(1, tapCount);
	}

	/// <summary>
	/// The spinner crashed (at a level-up): it stops.
	/// </summary>
	public void OnLinkedCrash(Object crash)
	{
		rpm = 0f;
		turns = 0f;
		GameManager.GetInstance().OnSpin(0, 0);
	}

	void Update()
	{
		// A spinner at rest, such as the blown-up copy, reports nothing, so it never hides the rpm of
		// the live one.
		if (rpm <= 0f)
		{
			return;
		}
		GameManager manager = GameManager.GetInstance();
		rpm = Mathf.Max(0f, rpm - friction * manager.GetFrictionMultiplier() * Time.deltaTime);
		float degrees = rpm * 6f * Time.deltaTime;
		transform.localRotation = transform.localRotation * Quaternion.AngleAxis(degrees, axis);
		turns += degrees / 360f;
		int whole = (int)turns;
		turns -= whole;
		manager.OnSpin((long)rpm, whole);
	}
}
