/*
 * Drives one part of a physics assembly through three stages, Assembled, InProgress and
 * Disassembled, triggered by a player drag, a strong collision, a bomb, or the autoDisassemble
 * flag. A drag runs StartDrag, then DoDrag every frame, then StopDrag. StartDrag moves an
 * Assembled part to InProgress. DoDrag slides or rotates it within limits measured against a
 * temporary progress Transform, and reaching a limit calls OnDisassemble again to finish. Every
 * stage change is sent to the listeners array by SendMessage. While a mandatory constrained child
 * is dragged, its nearest rigid ancestor is paused, and it is resumed on release or completion. A
 * Disassembled part whose Rigidbody has slept for rigidbodyDieTime loses that Rigidbody or is
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Disassemble : MonoBehaviour
{
    /// <summary>
    /// Current stage. OnDisassemble advances it one step per call, while OnExplode jumps straight
    /// to Disassembled.
    /// </summary>
    public DisassembleState disassembleState;
    public bool canDisassemble = true;
    /// <summary>
    /// FixedUpdate disassembles the part fully as soon as CanDisassemble allows it, then clears
    /// this flag so that it fires once.
    /// </summary>
    public bool autoDisassemble;
    /// <summary>
    /// Local-space slide axis. Start normalizes it, and DoDrag turns it into a world direction with
    /// TransformDirection.
    /// </summary>
    public Vector3 constrainDirection;
    /// <summary>
    /// When set, StartDrag disables colliders and pauses the rigid ancestor, and StopDrag completes
    /// only once distanceMoved has reached constrainDistance.
    /// </summary>
    public bool constrainMandatory;
    /// <summary>
    /// Upper slide limit along constrainDirection; zero turns sliding off. When this and
    /// rotationAngle are both zero, the first OnDisassemble step unparents the part at once.
    /// </summary>
    public float constrainDistance;
    /// <summary>
    /// Lower slide limit. The clamp uses the min and max of the two limits, so either may be the
    /// larger.
    /// </summary>
    public float constrainMinDistance;
    /// <summary>
    /// Reaching the upper slide or angle limit, or releasing a non-mandatory drag, completes
    /// disassembly. When false, CanDrag still lets a constrained part be dragged even if it cannot
    /// disassemble.
    /// </summary>
    public bool disassembleOnExceedConstraint = true;
    public bool freeRotation;
    /// <summary>
    /// Hinge axis in the progress Transform's local space. ProjectOntoPlane removes the axis
    /// component exactly only when this vector has unit length.
    /// </summary>
    public Vector3 rotationDirection;
    public bool rotationMandatory;
    /// <summary>
    /// Upper angle in degrees. In hinge mode it bounds the accumulated angle; in free mode it
    /// bounds the quaternion angle to [0, rotationAngle]; zero disables the rotation limit.
    /// </summary>
    public float rotationAngle;
    public float rotationMinAngle;
    public bool disassembleOnExceedMinConstraint;
    /// <summary>
    /// Checked per collider as well: a child collider whose own Disassemble has this flag off stays
    /// disabled.
    /// </summary>
    public bool renableCollisionsOnDisassemble = true;
    public AudioClip disassembleSound;
    public AudioClip finishSound;
    /// <summary>
    /// Every non-null entry must be Disassembled before CanDisassemble allows this part. Entries
    /// are read through their Disassemble component.
    /// </summary>
    public GameObject[] prerequisites = new GameObject[0];
    /// <summary>
    /// Notified through SendMessage with DontRequireReceiver, so a listener may lack any handler.
    /// </summary>
    public GameObject[] listeners = new GameObject[0];
    /// <summary>
    /// Together with lastBomb, this stops a second bomb from re-exploding the part.
    /// </summary>
    public bool isExploded;
    public bool isOptional;
    public bool selfDestruct;
    public bool canExplode = true;
    public bool breakJoints = true;
    /// <summary>
    /// Relative collision speed above which the part disassembles. Infinity means never; children
    /// with a finite value get collisions forwarded to them.
    /// </summary>
    public float collisionThreshold = Mathf.Infinity;
    /// <summary>
    /// Seconds a sleeping Disassembled Rigidbody waits before cleanup, counted from
    /// lastRigidbodyDieTime.
    /// </summary>
    public float rigidbodyDieTime = 10;
    public bool outOfBoundsDestroy = true;
    public Disassemble redirectDrag;

    /// <summary>
    /// Vector3.zero marks a slide that has not started: the first DoDrag only records the start and
    /// moves nothing.
    /// </summary>
    private Vector3 originalPosition = Vector3.zero;
    /// <summary>
    /// Slide distance committed by earlier drags; StopDrag adds the current drag's contDistance.
    /// </summary>
    private float distanceMoved;
    /// <summary>
    /// Offset of the current drag along the slide axis, after clamping the total to the limits.
    /// </summary>
    private float contDistance;
    /// <summary>
    /// Marker values: zero means a fresh start, one means a drag resumed after StopDrag, and any
    /// other value is the reference direction in progress space.
    /// </summary>
    private Vector3 originalRotation = Vector3.zero;
    private Quaternion originalLocalRotation;
    private Quaternion freeRotateOriLocalRotation = Quaternion.identity;
    /// <summary>
    /// Hinge angle committed by earlier drags and by rebasing steps above 90 degrees.
    /// </summary>
    private float distanceRotated;
    private Vector3 projected;
    /// <summary>
    /// Separate root object holding the part's pose at drag start. It exists only while dragging,
    /// which IsDragging and the FixedUpdate cleanup both check.
    /// </summary>
    private Transform progressTransform;
    private float contAngle;
    /// <summary>
    /// Touch point at drag start, used as the slide baseline.
    /// </summary>
    private Vector3 progressTouchPosition;
    private Bomb lastBomb;
    /// <summary>
    /// Filled by OnPreExplode. OnExplode uses it to skip children whose exploding parent already
    /// reaches them.
    /// </summary>
    private List<GameObject> explodingObjects;
    /// <summary>
    /// Reset on collisions and by WakeUp, which delays cleanup.
    /// </summary>
    private float lastRigidbodyDieTime;
    /// <summary>
    /// Set by Pause, which saves the velocities below so that UnPause can restore them.
    /// </summary>
    private bool rigidPaused;
    private Vector3 rigidVelocity;
    private Vector3 rigidAngularVelocity;
    /// <summary>
    /// Counts calls to SetAssembleCounted; any value above one is logged as an error.
    /// </summary>
    private int assembleCounted;
    private int disassembleCounted;

    protected void Start()
    {
        // A unit axis makes DoDrag's dot product give distance in world units along the axis.
        constrainDirection = constrainDirection.normalized;
        freeRotateOriLocalRotation = transform.localRotation;
        // Starts the cleanup timer, so a part cannot be cleaned up before rigidbodyDieTime has
        // passed.
        lastRigidbodyDieTime = Time.time;
    }

    protected void FixedUpdate()
    {
        if (disassembleState != DisassembleState.Disassembled && autoDisassemble && CanDisassemble())
        {
            print("auto disassemble " + this);
            autoDisassemble = false;
            // Each OnDisassemble call advances one stage, so two calls take an Assembled part
            // through InProgress to Disassembled. From InProgress, the second call finds
            // Disassembled and does nothing.
            OnDisassemble();
            OnDisassemble();
        }
        if (outOfBoundsDestroy)
        {
            // Parts that have fallen below y = -50 are removed.
            if (transform.position.y < -50)
            {
                print("out of bounds destroy " + this);
                Destroy(gameObject);
            }
        }

        // Cleanup runs only for a Disassembled part whose Rigidbody is asleep, that is not being
        // dragged, and whose timer has run out.
        if (disassembleState == DisassembleState.Disassembled &&
            GetComponent<Rigidbody>() && GetComponent<Rigidbody>().IsSleeping() && !progressTransform &&
            Time.time - lastRigidbodyDieTime > rigidbodyDieTime)
        {
            PrepRigidbody p = GetComponent<PrepRigidbody>();
            if (p)
            {
                // Freeze flags are cleared before the Rigidbody is removed. Removal happens only
                // when a PrepRigidbody is present, since the collision and explosion handlers
                // rebuild the Rigidbody through CreateRigidbody.
                p.freezePosition[0] = p.freezePosition[1] = p.freezePosition[2] = false;
                p.freezeRotation[0] = p.freezeRotation[1] = p.freezeRotation[2] = false;
                Destroy(GetComponent<Rigidbody>());
            }
            if (selfDestruct)
            {
                Destroy(gameObject);
            }
        }
    }

    protected void OnCollisionEnter(Collision collision)
    {
        // Contacts are checked in order. The first contact on this object's own collider claims
        // the collision; the first one on a child with its own finite threshold forwards it
        // instead.
        bool isSelf = false;
        foreach (ContactPoint contact in collision.contacts)
        {
            if (contact.thisCollider.gameObject == gameObject)
            {
                isSelf = true;
                break;
            }
            if (contact.thisCollider.transform.IsChildOf(transform) &&
                contact.thisCollider.gameObject.GetComponent<Disassemble>() != null &&
                contact.thisCollider.gameObject.GetComponent<Disassemble>().collisionThreshold !=
                Mathf.Infinity)
            {
                // The child handles the collision through its own OnCollisionEnter, and this part
                // ignores it.
                contact.thisCollider.gameObject.SendMessage("OnCollisionEnter", collision,
                    SendMessageOptions.DontRequireReceiver);
                return;
            }
        }
        // A collision touching only plain child colliders, or one with no contacts, is ignored.
        if (!isSelf)
        {
            return;
        }
        // For example, with collisionThreshold 5, a relative speed of 6 runs both OnDisassemble
        // steps in one hit.
        float col = collision.relativeVelocity.magnitude;
        if (col > collisionThreshold && disassembleState != DisassembleState.Disassembled)
        {
            OnDisassemble();
            OnDisassemble();
        }
        else if (disassembleState == DisassembleState.Disassembled)
        {
            // An already Disassembled part hit again restarts its cleanup timer, gets its
            // Rigidbody back if needed, and returns to gravity unless it is paused for a dragged
            // child.
            lastRigidbodyDieTime = Time.time;
            PrepRigidbody p = GetComponent<PrepRigidbody>();
            if (p && !GetComponent<Rigidbody>())
            {
                p.CreateRigidbody();
            }
            if (!rigidPaused) {
                GetComponent<Rigidbody>().isKinematic = false;
                GetComponent<Rigidbody>().useGravity = true;
            }
        }
    }

    protected void OnDestroy()
    {
        // progressTransform is a separate root object, so it would outlive this part unless
        // destroyed here.
        if (progressTransform)
        {
            Destroy(progressTransform.gameObject);
        }
    }

    /// <summary>
    /// Maps each blasted collider to its hit target through Bomb.FindHitTargetTransform, dropping
    /// null colliders and those without a target. OnExplode reads this list, so it is expected to
    /// run first.
    /// </summary>
    public void OnPreExplode(Collider[] explodingObjects)
    {
        this.explodingObjects = new List<GameObject>();
        foreach (Collider o in explodingObjects)
        {
            if (o)
            {
                Transform hitTarget = Bomb.FindHitTargetTransform(o.transform);
                if (hitTarget)
                {
                    this.explodingObjects.Add(hitTarget.gameObject);
                }
            }
        }
    }

    public void OnExplode(Bomb bomb)
    {
        // A part that has already exploded ignores later bombs.
        if (lastBomb && isExploded)
        {
            return;
        }
        if (!canExplode)
        {
            return;
        }

        if (bomb == null)
        {
            return;
        }
        // When the parent can explode and is in the blast set, the parent's own OnExplode can
        // recurse into this child, so the child skips this call.
        if (transform.parent && transform.parent.GetComponent<Disassemble>() &&
            transform.parent.GetComponent<Disassemble>().canExplode &&
            explodingObjects.Contains(transform.parent.gameObject))
        {
            return;
        }

        lastBomb = bomb;
        isExploded = true;

        // The Rigidbody is ensured first, because forces and constraints are applied to it further
        // down.
        PrepRigidbody p = GetComponent<PrepRigidbody>();
        if (p && !GetComponent<Rigidbody>())
        {
            p.CreateRigidbody();
        }
        foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>())
        {
            r.isKinematic = false;
            r.useGravity = true;
            r.constraints = RigidbodyConstraints.None;
        }

        // The part leaves a physics parent so that it moves on its own.
        if (transform.parent)
        {
            if (transform.parent.GetComponent<Rigidbody>() || transform.parent.GetComponent<PrepRigidbody>())
            {
                transform.parent = null;
            }
        }

        if (breakJoints)
        {
            Joint[] joints = GetComponents<Joint>();
            foreach (Joint j in joints)
            {
                Destroy(j);
            }
        }

        // Children are collected first because unparenting them during the transform loop would
        // change the list being walked.
        List<Transform> addList = new List<Transform>();
        foreach (Transform c in transform)
        {
            if (c.GetComponent<Rigidbody>() || c.GetComponent<PrepRigidbody>())
            {
                addList.Add(c);
            }
        }
        foreach (Transform c in addList)
        {
            // A child with a Joint stays attached unless breakJoints is set, but it is still
            // exploded below.
            if (!c.GetComponent<Joint>() || breakJoints)
            {
                c.parent = null;
            }
            Disassemble d = c.GetComponent<Disassemble>();
            if (d)
            {
                d.OnExplode(bomb);
            }
        }

        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Extrapolate;
        // The force is random between half and all of bomb.power times mass, so acceleration does
        // not depend on mass. For example, power 10 and mass 2 give a force from 10 to 20.
        float power = Random.Range(0.5f * bomb.power * GetComponent<Rigidbody>().mass, bomb.power * GetComponent<Rigidbody>().mass);
        GetComponent<Rigidbody>().AddExplosionForce(power, bomb.explosionPos, bomb.radius, bomb.under);

        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

        // An explosion skips InProgress, and listeners are told only about the final stage.
        disassembleState = DisassembleState.Disassembled;

        foreach (GameObject listener in listeners)
        {
            if (listener)
            {
                listener.SendMessage("OnLinkedDisassemble", disassembleState, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public DisassembleState GetDisassembleState()
    {
        return disassembleState;
    }

    public bool GetDisassembled()
    {
        return disassembleState == DisassembleState.Disassembled;
    }

    public bool CanDisassemble()
    {
        // False for a part that is already Disassembled or has canDisassemble off. Otherwise the
        // prerequisites decide; null entries are skipped, and an empty array leaves the result
        // true.
        bool candis = !GetDisassembled() && canDisassemble;
        if (!candis)
        {
            return candis;
        }
        foreach (GameObject obj in prerequisites)
        {
            if (obj == null)
            {
                continue;
            }
            if (!obj.GetComponent<Disassemble>().GetDisassembled())
            {
                candis = false;
                break;
            }
        }
        return candis;
    }

    public void OnDisassemble()
    {
        // One stage per call; a call on a Disassembled part does nothing.
        if (disassembleState == DisassembleState.Assembled)
        {
            // Needs an AudioSource on this object, although PlayOneShot plays the clip on a
            // separate temporary source.
            if (GetComponent<AudioSource>() && disassembleSound)
            {
                PlayOneShot(disassembleSound);
            }
            if (!GetComponent<Rigidbody>())
            {
                PrepRigidbody p = GetComponent<PrepRigidbody>();
                if (p)
                {
                    p.CreateRigidbody();
                }
            }
            // These lines assume a Rigidbody exists, either already or from CreateRigidbody.
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().useGravity = true;

            // Parent joints connected to this body are removed. A constrained part stays parented
            // during InProgress, so its hinge rotation stays local to the parent; an unconstrained
            // part is freed at once.
            if (transform.parent && breakJoints)
            {
                Joint[] joints = transform.parent.GetComponents<Joint>();
                if (constrainDistance == 0 && rotationAngle == 0)
                {
                    transform.parent = null;
                }
                foreach (Joint j in joints)
                {
                    if (j.connectedBody == GetComponent<Rigidbody>())
                    {
                        Destroy(j);
                    }
                }
            }

            // A part that only slides has its rotation frozen during InProgress; the finish step
            // clears all constraints.
            if (constrainDistance > 0 && rotationAngle == 0)
            {
                GetComponent<Rigidbody>().freezeRotation = true;
            }
            disassembleState = DisassembleState.InProgress;
            foreach (GameObject listener in listeners)
            {
                if (listener)
                {
                    listener.SendMessage("OnLinkedDisassemble", disassembleState, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else if (disassembleState == DisassembleState.InProgress)
        {
            if (GetComponent<AudioSource>() && finishSound)
            {
                PlayOneShot(finishSound);
            }
            // Detaches only from a physics parent. UnPauseParent runs before unparenting because
            // it walks up from transform.parent.
            if (transform.parent)
            {
                PrepRigidbody p = transform.parent.GetComponent<PrepRigidbody>();
                if (transform.parent.GetComponent<Rigidbody>() || p)
                {
                    UnPauseParent();
                    SetConvex();
                    transform.parent = null;
                }
            }
            if (!GetComponent<Rigidbody>())
            {
                PrepRigidbody p = GetComponent<PrepRigidbody>();
                if (p)
                {
                    p.CreateRigidbody();
                }
            }

            // Also clears the freezeRotation set by the first step.
            if (GetComponent<Rigidbody>())
            {
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            }

            // Turns back on the colliders that StartDrag disabled for mandatory parts.
            if (renableCollisionsOnDisassemble)
            {
                Collider[] cols = GetComponentsInChildren<Collider>();
                foreach (Collider col in cols)
                {
                    Disassemble d = col.gameObject.GetComponent<Disassemble>();
                    if (!d || d.renableCollisionsOnDisassemble)
                    {
                        col.enabled = true;
                    }
                }
            }

            // Removes this part's own HingeJoints; joints on the parent were handled in the first
            // step.
            if (breakJoints)
            {
                HingeJoint[] joints = GetComponents<HingeJoint>();
                foreach (HingeJoint j in joints)
                {
                    print("disconnect " + this + " hinge " + j);
                    Destroy(j);
                }
            }

            disassembleState = DisassembleState.Disassembled;

            // SetGravity expects a Rigidbody on this object, which the steps above try to ensure.
            SetGravity();

            if (GetComponent<AudioSource>())
            {
                // Stops the drag sound that StartDrag started.
                GetComponent<AudioSource>().Pause();
            }
            foreach (GameObject listener in listeners)
            {
                if (listener)
                {
                    listener.SendMessage("OnLinkedDisassemble", disassembleState, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Needs a selected TouchAnim. The part can then be dragged if it can disassemble or is already
    /// Disassembled, or if it is constrained and disassembleOnExceedConstraint is off, so it can
    /// move within its limits without detaching.
    /// </summary>
    public bool CanDrag () {
        TouchAnim tan = GetComponent<TouchAnim> ();
        if (tan && tan.GetSelected()) {
            if (CanDisassemble () || GetDisassembled ()) {
                return true;
            }
            if (!disassembleOnExceedConstraint) {
                if (rotationAngle != 0 || constrainDistance != 0) {
                    return true;
                }
            }
        }
        return false;
    }
    
    public bool StartDrag (Vector3 springPos) {
        if (!CanDrag ()) {
            print ("Can't drag " + this);
            return false;
        }

        // Snapshot of the pose at drag start; DoDrag measures every offset against it, and the
        // object is reused if one is left over.
        if (!progressTransform)
        {
          progressTransform = new GameObject("Progress Transform").transform;
        }
        progressTransform.position = transform.position;
        progressTransform.rotation = transform.rotation;
        progressTouchPosition = springPos;

        // The sound keeps playing until StopDrag or the finish step pauses it.
        if (GetComponent<AudioSource> () && disassembleState != DisassembleState.Disassembled) {
            GetComponent<AudioSource> ().Play ();
        }
        
        
        PrepRigidbody p = gameObject.GetComponent<PrepRigidbody>();
        if (p && !GetComponent<Rigidbody> ())
        {
            p.CreateRigidbody();
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().useGravity = true;
        }
        
        
        // For mandatory parts under a physics parent, this part's colliders are disabled. The
        // nearest ancestor with a Rigidbody is also made kinematic until release or completion.
        if (constrainMandatory || rotationMandatory) {
            if (transform.parent) {
                Rigidbody rb = transform.parent.GetComponent<Rigidbody> ();
                PrepRigidbody prep = transform.parent.GetComponent<PrepRigidbody>();
                if (rb || prep) {
                    Collider[] cols = GetComponentsInChildren<Collider> ();
                    foreach (Collider col in cols) {
                        col.enabled = false;
                    }
                }
                PauseParent ();
            }
        } 

        // The first drag of an Assembled part moves it to InProgress, the only stage DoDrag acts
        // on.
        if (disassembleState == DisassembleState.Assembled) {
            OnDisassemble ();
        }
        foreach (GameObject listener in listeners) {
            if (listener) {
                listener.SendMessage ("OnDragStart", SendMessageOptions.DontRequireReceiver);
            }
        }
        return true;
    }

    public void DoDrag (Vector3 springPos) {
                // Sliding and rotation can both apply in one frame. Free rotation and hinge
                // rotation exclude each other.
                if (disassembleState == DisassembleState.InProgress) {
                    if (constrainDistance > 0) {
                        float mindist = constrainMinDistance;
                        float dist = constrainDistance;
                        Vector3 dir = transform.TransformDirection (constrainDirection);
                        // The first frame of a fresh slide records the baseline and resets
                        // distanceMoved, so movement starts on the next frame.
                        if (originalPosition == Vector3.zero) {
                            originalPosition = progressTouchPosition;
                            distanceMoved = 0;
                        }
                        else {
                            // For example, with distanceMoved 0.2, a touch moved 0.5 along the
                            // axis, and limits 0 and 0.6, dis is 0.7 and is clamped to 0.6.
                            // contDistance becomes 0.4, and the part sits 0.4 from the drag-start
                            // pose.
                            contDistance = Vector3.Dot (springPos - progressTouchPosition, dir);
                            float dis = distanceMoved + contDistance;
                            dis = Mathf.Clamp (dis, Mathf.Min (mindist, dist), Mathf.Max (mindist, dist));
                            if(Mathf.Abs(dis) > 0) {
                                print("moved: " + dis);
                            }
                            contDistance = dis - distanceMoved;
                            
                            // progressTransform already holds the effect of earlier drags, so only
                            // this drag's offset is added.
                            transform.position = contDistance * dir + progressTransform.position;
                            Debug.DrawLine (originalPosition, progressTransform.position, Color.red);
                            Debug.DrawLine (progressTransform.position, transform.position, Color.green);
                            // Reaching a limit finishes disassembly. Later frames then do nothing,
                            // because the stage is no longer InProgress.
                            if (dis <= constrainMinDistance && disassembleOnExceedMinConstraint) {
                                OnDisassemble ();
                            }
                            if (dis >= constrainDistance && disassembleOnExceedConstraint) {
                                OnDisassemble ();
                            }
                            foreach (GameObject listener in listeners) {
                                if (listener) {
                                    listener.SendMessage ("OnLinkedMovement", dis,
                                        SendMessageOptions.DontRequireReceiver);
                                }
                            }
                        }
                    }
                    if (freeRotation) {
                        Vector3 dir = progressTransform.TransformDirection (rotationDirection);
                        projected = springPos - progressTransform.position;
                        projected = progressTransform.InverseTransformDirection (projected);
                        // A fresh start stores the reference direction and the starting local
                        // rotation without moving the part.
                        if (originalRotation == Vector3.zero) {
                            originalPosition = progressTouchPosition - progressTransform.position;
                            originalRotation = projected;
                            originalLocalRotation = transform.localRotation;
                        }
                        else if (originalRotation == Vector3.one) {
                
                            originalRotation = projected;
                            originalLocalRotation = transform.localRotation;
                        }
                        else {
                            Debug.DrawLine (progressTransform.position, progressTransform.position + dir, Color.magenta);
                            Debug.DrawLine (progressTransform.position, progressTransform.position + progressTransform.TransformDirection (projected), new Color (1, .8f, .4f));
                            Debug.DrawLine (progressTransform.position, progressTransform.position + progressTransform.TransformDirection (originalRotation), new Color (1, .5f, .8f));
                            Debug.DrawLine (progressTransform.position, springPos, Color.cyan);
                    
                            // The starting local rotation is combined with the rotation that turns
                            // the reference direction onto the current touch direction, both taken
                            // in progress space.
                            Quaternion rotQuat = originalLocalRotation * Quaternion.FromToRotation (originalRotation, progressTransform.InverseTransformDirection (springPos - progressTransform.position));
                            // ToAngleAxis measures the whole combined rotation, including
                            // originalLocalRotation. For example, with rotationAngle 45, a
                            // 60-degree result is clamped to 45 and then completes disassembly.
                            if (Mathf.Abs(rotationAngle) > 0) {
                                float angle;
                                Vector3 axis;
                                rotQuat.ToAngleAxis (out angle, out axis);
                                angle = Mathf.Clamp (angle, 0, rotationAngle);
                                rotQuat = Quaternion.AngleAxis (angle, axis);
                        
                                Debug.DrawLine (progressTransform.position, progressTransform.position + axis, Color.yellow);
                                print("freerotateangle: " + angle);
                                if (disassembleOnExceedConstraint) {
                                    if (angle >= rotationAngle) {
                                        OnDisassemble ();
                                    }
                                }
                                foreach (GameObject listener in listeners) {
                                    if (listener) {
                                        listener.SendMessage ("OnLinkedRotationFree", rotQuat,
                                            SendMessageOptions.DontRequireReceiver);
                                    }
                                }
                            }
                            transform.localRotation = rotQuat;
                        }
                    }
                    else if (Mathf.Abs(rotationAngle) > 0) {
                        float minang = rotationMinAngle;
                        float ang = rotationAngle;
                        Vector3 dir = progressTransform.TransformDirection (rotationDirection);
                        projected = springPos - progressTransform.position;
                        projected = progressTransform.InverseTransformDirection (projected);
                        // The touch offset in progress space is flattened onto the plane
                        // perpendicular to the hinge axis.
                        projected = ProjectOntoPlane (projected, rotationDirection);
                        {
                            Debug.DrawLine (progressTransform.position, progressTransform.position + dir, Color.red);
                            Debug.DrawLine (progressTransform.position, progressTransform.position + progressTransform.TransformDirection (projected), new Color (1, .8f, .4f));
                            Debug.DrawLine (progressTransform.position, progressTransform.position + progressTransform.TransformDirection (originalRotation), new Color (1, .5f, .8f));
                            if (originalRotation == Vector3.zero) {
                                originalRotation = projected;
                                originalLocalRotation = transform.localRotation;
                                // A fresh start also clears the committed hinge angle.
                                distanceRotated = 0;
                            }
                            else if (originalRotation == Vector3.one) {
                                // A resumed drag keeps distanceRotated and originalLocalRotation,
                                // and only takes a new reference direction.
                                originalRotation = projected;
                            }
                            else {
                                contAngle = ContAngle (originalRotation, projected, rotationDirection);
                                // ContAngle returns 0 to 360; values above 180 become negative, so
                                // a 60-degree turn the other way gives 300 and then -60.
                                if (Mathf.Abs (contAngle) > 180) {
                                    contAngle -= 360;
                                }
                                float rotated = distanceRotated + contAngle;
                                // After a step over 90 degrees, the reference moves to the current
                                // direction and the step is committed. This lets the total pass
                                // 180 degrees without wrapping; rotated was computed just before
                                // and is unchanged.
                                if (Mathf.Abs (contAngle) > 90) {
                                    originalRotation = projected;
                                    distanceRotated += contAngle;
                                    contAngle = 0;
                                }
                                // For example, with limits -10 and 90, a total of 100 is clamped
                                // to 90 and completes disassembly when the flag is on.
                                rotated = Mathf.Clamp (rotated, Mathf.Min (minang, ang), Mathf.Max (minang, ang));
                                transform.localRotation = originalLocalRotation * Quaternion.AngleAxis (rotated, rotationDirection);
                                if (rotated <= minang && disassembleOnExceedMinConstraint) {
                                    OnDisassemble ();
                                }
                                if (rotated >= ang && disassembleOnExceedConstraint) {
                                    OnDisassemble ();
                                }
                                foreach (GameObject listener in listeners) {
                                    if (listener) {
                                        listener.SendMessage ("OnLinkedRotation", rotated,
                                            SendMessageOptions.DontRequireReceiver);
                                    }
                                }
                            }
                        }
                    }
                }
    }
    
    public void StopDrag () {
        // The marker one makes the next drag re-anchor, and the current drag's slide and angle are
        // committed.
        originalRotation = Vector3.one;
        distanceRotated += contAngle;
        distanceMoved += contDistance;
        if (GetComponent<AudioSource> ()) {
            GetComponent<AudioSource> ().Pause ();
        }


        if (disassembleOnExceedConstraint) {
            // When neither constraint is mandatory, every release completes disassembly. For
            // example, a mandatory slide at 0.4 of 0.6 stays InProgress.
            if ((constrainMandatory && distanceMoved >= constrainDistance) || !constrainMandatory) {
        
                if ((rotationMandatory && distanceRotated >= rotationAngle) || !rotationMandatory) {
        
                    OnDisassemble ();
                    SetConvex ();
                }
        
            }
        }
        
        
        // Same rule against the lower limits.
        if (disassembleOnExceedMinConstraint) {
            if ((constrainMandatory && distanceMoved <= constrainMinDistance) || !constrainMandatory) {
        
                if ((rotationMandatory && distanceRotated <= rotationMinAngle) || !rotationMandatory) {
        
                    OnDisassemble ();
                    SetConvex ();
                }
        
            }
        }

        // A part still InProgress gives up a PrepRigidbody-built Rigidbody, gets its colliders
        // back, and resumes its rigid ancestor, staying attached for a later drag.
        if (disassembleState == DisassembleState.InProgress) {
            PrepRigidbody p = gameObject.GetComponent<PrepRigidbody>();
            if (p && GetComponent<Rigidbody>())
            {
                Destroy(GetComponent<Rigidbody>());
            }
            if (renableCollisionsOnDisassemble) {
                Collider[] cols = GetComponentsInChildren<Collider> ();
                foreach (Collider col in cols) {
                    Disassemble d = col.gameObject.GetComponent<Disassemble>();
                    if (!d || d.renableCollisionsOnDisassemble) {
                        col.enabled = true;
                    }
                }
            }
            if (constrainMandatory || rotationMandatory) {
                if (transform.parent) {
                    UnPauseParent ();
                }
            }
        }

        if (progressTransform) {
            // Destroying it marks the drag as over for IsDragging and lets the FixedUpdate cleanup
            // run.
            Destroy (progressTransform.gameObject);
            progressTransform = null;
        }
        foreach (GameObject listener in listeners) {
            if (listener) {
                listener.SendMessage ("OnDragStop", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void ResetProgressRotation()
    {
        print("reset rotation");
        // The zero marker makes the next DoDrag treat rotation as a fresh start; in hinge mode
        // this also clears distanceRotated.
        originalRotation = Vector3.zero;
    }

    public void ResetProgressTransform()
    {
        // Also restarts the slide baseline, which resets distanceMoved on the next frame, and
        // re-snapshots the drag-start pose.
        originalRotation = Vector3.zero;
        originalPosition = Vector3.zero;
        if (progressTransform)
        {
            progressTransform.position = transform.position;
            progressTransform.rotation = transform.rotation;
        }
    }

    public bool IsDragging()
    {
        return progressTransform != null;
    }

    public void SetProgressTransformPosition(Vector3 pos)
    {
        // Does nothing when no drag is active.
        if (progressTransform != null)
        {
            progressTransform.position = pos;
        }
    }

    public void SetConvex()
    {

    }

    public float GetDistanceMoved()
    {
        return distanceMoved;
    }
    
    public void SetDistanceMoved(float dist)
    {
        distanceMoved = dist;
        // A nonzero position keeps the next DoDrag from treating the slide as fresh and resetting
        // distanceMoved. A part exactly at the origin would still reset it.
        originalPosition = transform.position;
    }

    public bool GetRigidPaused()
    {
        return rigidPaused;
    }

    public bool GetAssembleCounted()
    {
        return assembleCounted > 0;
    }

    public void SetAssembleCounted()
    {
        // Expected to be called at most once; later calls still count but also log an error.
        ++assembleCounted;
        if (assembleCounted > 1)
        {
            Debug.LogError("Part " + gameObject + " assemble counted " + assembleCounted);
        }
    }

    public bool GetDisassembleCounted()
    {
        return disassembleCounted > 0;
    }

    public void SetDisassembleCounted()
    {
        ++disassembleCounted;
        if (disassembleCounted > 1)
        {
            Debug.LogError("Part " + gameObject + " disassemble counted " + disassembleCounted);
        }
    }

    public void WakeUp()
    {
        // Restarts the cleanup timer without touching physics.
        lastRigidbodyDieTime = Time.time;
    }

    void PauseParent() {
        print("pause parent: " + transform.parent);
        if (transform.parent) {
            Rigidbody rb = transform.parent.GetComponent<Rigidbody> ();
            Transform par = transform.parent;
            // Walks up to the first ancestor that has a Rigidbody; it stops at the root if none is
            // found.
            while (rb == null && par.parent != null) {
                rb = par.parent.GetComponent<Rigidbody> ();
                par = par.parent;
            }
            if (rb) {
                Disassemble disscript = rb.gameObject.GetComponent<Disassemble> ();
                if(disscript) {
                    print ("pause parentdis: " + disscript);
                    disscript.Pause ();
                }
            }
        }
    }
    
    void UnPauseParent() {
        if (transform.parent) {
            Rigidbody rb = transform.parent.GetComponent<Rigidbody> ();
            Transform par = transform.parent;
            while (rb == null && par.parent != null) {
                rb = par.parent.GetComponent<Rigidbody> ();
                par = par.parent;
            }
            if (rb) {
                Disassemble disscript = rb.gameObject.GetComponent<Disassemble> ();
                if (disscript) {
                    disscript.UnPause ();
                }
            }
        }
    }
    
    void Pause() {
        // Only a moving, non-kinematic, not-yet-paused body is paused, and its velocities are
        // saved first so UnPause can restore them.
        if (GetComponent<Rigidbody> () && !GetComponent<Rigidbody> ().isKinematic && !rigidPaused) {
            print (gameObject + " pause physics");
            rigidVelocity = GetComponent<Rigidbody> ().velocity;
            rigidAngularVelocity = GetComponent<Rigidbody> ().angularVelocity;
            GetComponent<Rigidbody> ().isKinematic = true;
            rigidPaused = true;
        }
    }
    
    void UnPause() {
        // Only undoes a pause made by Pause, restores the saved velocities, wakes the body, and
        // clears the saved values.
        if (GetComponent<Rigidbody> () && GetComponent<Rigidbody> ().isKinematic && rigidPaused) {
            print (gameObject + " unpause physics");
            GetComponent<Rigidbody> ().isKinematic = false;
            GetComponent<Rigidbody> ().velocity = rigidVelocity;
            GetComponent<Rigidbody> ().angularVelocity = rigidAngularVelocity;
            GetComponent<Rigidbody> ().WakeUp ();
            rigidVelocity = Vector3.zero;
            rigidAngularVelocity = Vector3.zero;
            rigidPaused = false;
        }
    }
    
    void SetGravity() {
        // Requires a Rigidbody on this object. GetComponentsInChildren also includes this object,
        // so its constraints are cleared too.
        GetComponent<Rigidbody> ().isKinematic = false;
        GetComponent<Rigidbody> ().useGravity = true;
        Rigidbody[] rbs = GetComponentsInChildren<Rigidbody> ();
        foreach (Rigidbody r in rbs) {
            r.isKinematic = false;
            r.useGravity = true;
            r.constraints = RigidbodyConstraints.None;
        }
    }

    Vector3 ProjectOntoPlane(Vector3 project, Vector3 plane)
    {
        // Removes the component along the normal. For example, (1,2,0) with normal (0,1,0) gives
        // (1,0,0).
        return project - Vector3.Dot(project, plane) * plane;
    }

    float ContAngle(Vector3 fwd, Vector3 targetDir, Vector3 upDir)
    {
        // Vector3.Angle gives 0 to 180 degrees; a turn against upDir becomes 360 minus that, so 30
        // degrees becomes 330. Parallel vectors keep the plain angle.
        float angle = Vector3.Angle(fwd, targetDir);

        if (AngleDir(fwd, targetDir, upDir) == -1)
        {
            return 360.0f - angle;
        }
        else
        {
            return angle;
        }
    }

    float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        // The sign of the cross product along up shows which way fwd turns toward targetDir.
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        if (dir > 0.0)
        {
            return 1.0f;
        }
        else if (dir < 0.0)
        {
            return -1.0f;
        }
        else
        {
            return 0.0f;
        }
    }

    void PlayOneShot (AudioClip clip) {
        // The sound plays from a temporary fully 3D source at the part's position, which is
        // destroyed after the clip's length, so it stays where the part was.
        GameObject o = new GameObject ("Disassemble sound");
        AudioSource src = o.AddComponent<AudioSource> ();
        o.transform.position = transform.position;
        src.playOnAwake = false;
        src.clip = clip;
        src.rolloffMode = AudioRolloffMode.Linear;
        // http://docs.unity3d.com/ScriptReference/AudioSource-spatialBlend.html
        src.spatialBlend = 1.0f;
        src.Play ();
        Destroy(o, clip.length);
    }


    protected void OnDrawGizmosSelected () {
        // In the editor, draws the slide range as a ray of length constrainDistance along the
        // world slide axis.
        if (constrainDirection != Vector3.zero) {
            Gizmos.color = new Color (1, 0.5f, 0);
            Gizmos.DrawRay (transform.position,
                constrainDistance * transform.TransformDirection (constrainDirection).normalized);
        }
    }
}
