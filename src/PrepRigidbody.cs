/*
 * Holds inspector-set physics settings and, when asked, adds a Rigidbody built from them to its
 * game object, or hands back the one already there unchanged.
 */
using UnityEngine;

public class PrepRigidbody: MonoBehaviour{
 
	public float mass = 1.0f;
	public float drag = 0;
	public float angularDrag = 0.05f;
	public bool useGravity;
	public bool isKinematic = false;
	public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
	public CollisionDetectionMode collisionDetection = CollisionDetectionMode.Discrete;
	public Vector3 centerOfMass = Vector3.zero;
	/// <summary>
	/// Indexes 0, 1 and 2 stand for the X, Y and Z axes; CreateRigidbody reads all three entries
	/// when it adds a body.
	/// </summary>
	public bool[] freezePosition = new bool[3];
	public bool[] freezeRotation = new bool[3];
 
	public Rigidbody CreateRigidbody(){
		if (!GetComponent<Rigidbody>()){ //If there's no rigidbody...
			this.gameObject.AddComponent<Rigidbody>(); //Create a rigidbody,
			GetComponent<Rigidbody>().mass = mass; //Set all of the
			GetComponent<Rigidbody>().drag = drag; //rigidbody's
			GetComponent<Rigidbody>().angularDrag = angularDrag; //settings
			GetComponent<Rigidbody>().useGravity = useGravity; //to what was
			GetComponent<Rigidbody>().isKinematic = isKinematic; //previously set
			GetComponent<Rigidbody>().interpolation = interpolation; 
			GetComponent<Rigidbody>().collisionDetectionMode = collisionDetection;
	 
			// A zero vector therefore leaves the center of mass Unity computes from the colliders.
			if (centerOfMass != Vector3.zero){ //If a center of mass for the physics calculations has been set,
				GetComponent<Rigidbody>().centerOfMass = centerOfMass; //apply it
			}
	 
			// Each set flag ORs one more bit into constraints, so freezePosition {true, false,
			// true} yields FreezePositionX | FreezePositionZ and leaves Y free.
			if (freezePosition[0]){
				GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezePositionX;
			}
			if (freezePosition[1]){
				GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezePositionY;
			}
			if (freezePosition[2]){
				GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezePositionZ;
			}
	 
			if (freezeRotation[0]){
				GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezeRotationX;
			}
			if (freezeRotation[1]){
				GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezeRotationY;
			}
			if (freezeRotation[2]){
				GetComponent<Rigidbody>().constraints|=RigidbodyConstraints.FreezeRotationZ;
			}
		}
		// When a body already existed, none of the fields above are applied to it.
		return GetComponent<Rigidbody>(); //Return the rigidbody
	}
}
