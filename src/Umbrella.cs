/*
 * Moves an umbrella-holding character by turning an eight-step orientation and a few tuned speeds
 * into a velocity that getSpeed returns on each call. The rotate methods change the orientation at
 * once, and FixedUpdate then animates the transform through the 45 degree turn. Three looping
 * coroutines started in Start ease the shared floatingSpeed toward a resting, upstream or falling
 * target, chosen by movementType and by whether the umbrella points up. Trigger callbacks switch
 * movementType to Stream or Knocked, and GotShot restores Normal after a delay. FixedUpdate clears
 * Stream on every physics step, so it holds only while OnTriggerStay2D keeps setting it again.
 */
using System.Collections;
using UnityEngine;

public class Umbrella : MonoBehaviour
{

    /// <summary>
    /// Normal derives speed from state, Stream marks presence in an upstream for the current
    /// physics step, and Knocked makes getSpeed use knockUpDirection and currentKnockUpSpead
    /// instead.
    /// </summary>
    enum MovementType
    {
        Normal, Stream, Knocked
    }


    /*
        * Umbrella states
        * 
        *      0 - up
        *      1 - up diagonal left
        *      2 - to the left
        *      3 - down diagonal left
        *      4 - down
        *      5 - down diagonal right
        *      6 - to the right
        *      7 - up diagonal right
        *  
        */


    private MovementType movementType;
    private MovementType correctMovement;

    /// <summary>
    /// Magnitude of the knocked velocity, set to BounceFromWalls by smallBounce, to KnockupSpeed by
    /// a Shot hit or to BounceSpeed by a Bounce hit.
    /// </summary>
    private float currentKnockUpSpead;
    /// <summary>
    /// Incremented by every GotShot start, so only the newest knock timer can end the Knocked
    /// state.
    /// </summary>
    private int knockCount;
    /// <summary>
    /// Horizontal velocity kept between getSpeed calls so it can be eased instead of jumping to the
    /// new target.
    /// </summary>
    private float currentSideSpeed; 

    [Tooltip("How fast do you float while holding the umbrella up")]
    public float floatingSpeed = 1;

    /// <summary>
    /// Copied from floatingSpeed in Start; it is the target of ResetToNormal and sets the side
    /// speed in states 1 and 7.
    /// </summary>
    private float originalMovementSpeed = 1;

    [Tooltip("How much do you go to the side when having the umbrella in a diagonal 1=100% of down speed.")]
    public float floatingSpeedSide = 1;

    [Tooltip("How fast do you fall while holding the umbrella not up")]
    public float fallingSpeed = 2;
    [Tooltip("How much do you go to the side when having the umbrella in a diagonal 1=100% of down speed.")]
    public float fallingSpeedSide = 1;

    [Tooltip("How fast do you go up when in an upstream.")]
    public float StreamUpSpeed = 1;
    [Tooltip("How fast do you get knocked up when hit by an object.")]
    public float KnockupSpeed = 2;

    [Tooltip("How far are you bounced away from bouncy stuff.")]
    public float BounceLength = 2;
    [Tooltip("How fast are you bounced away from bouncy stuff.")]
    public float BounceSpeed = 2;

    [Tooltip("How fast will you slow down after steam.")]
    public float slowDownSpeed = 0.0125f;
    
    [Tooltip("How fast will you speed upin steam.")]
    public float speedUpSpeed = 0.0125f;
    [Tooltip("How fast will you fall down.")]
    public float fallDownSpeed = 0.025f;


    [Tooltip("How fast do you get knocked back when you hit a wall.")]
    public float BounceFromWalls = 4;

    public Animator CatAnimator;

    /// <summary>
    /// Maximum change of currentSideSpeed per getSpeed call.
    /// </summary>
    public float VerticalAdaptSpeed = 0.01f; //the direction/speed will adapt 

    /// <summary>
    /// Orientation index from 0 to 7, one step per 45 degrees; the rotate methods wrap it inside
    /// that range.
    /// </summary>
    public int state = 0;

    /// <summary>
    /// Only the direction counts, because getSpeed normalizes it before scaling by
    /// currentKnockUpSpead.
    /// </summary>
    private Vector3 knockUpDirection = new Vector3(0,0,0);

    /*--- rotation ---*/
    public float rotationSpeed = 3f;
    private bool inRotation;
    /// <summary>
    /// Degrees of the current turn still to animate, counted down in FixedUpdate.
    /// </summary>
    private float rotationToDO = 45f;
    private int rotationDirection = 1;
    /// <summary>
    /// Final z angle of the current turn; for example, state 1 gives 315.
    /// </summary>
    private float rotationTarget;

    public int getState()
    {
        // Converts the index to degrees, so state 3 returns 135.
        return state * 45;
    }

    /* Rotate the umbrella to the right (by 45 degrees) */
    public void rotateright()
    {
        // Turns requested while one is still animating are ignored, which keeps state and
        // rotationTarget in step.
        if (!inRotation)
        {
            inRotation = true;
            state = (state + 1) % 8;
            rotationDirection = -1;
            // State 0 gives 360 % 360 = 0, state 6 gives 90.
            rotationTarget = (360 - 45 * state) % 360;
            rotationToDO = 45f;
        }
    }

    /* Rotate the umbrella to the left (by 45 degrees) */
    public void rotateleft() {
        if (!inRotation) {
            inRotation = true;
            // C# % keeps the sign, so 0 - 1 gives -1 here, and the next line maps it to 7.
            state = (state - 1) % 8;
            if (state == -1) state = 7;
            rotationDirection = 1;
            rotationTarget = (360 - 45 * state) % 360;
            rotationToDO = 45f;
        }
    }

    /// <summary>
    /// The y part is doubled before normalization, so a (1, 1) push travels along (1, 2); the knock
    /// lasts BounceLength seconds through GotShot.
    /// </summary>
    public void smallBounce(Vector3 direction)
    {
        movementType = MovementType.Knocked;
        knockUpDirection = new Vector3(direction.x, 2 * direction.y, 0);
        currentKnockUpSpead = BounceFromWalls;
        StartCoroutine(GotShot(BounceLength));
    }

    //return the current speed
    public Vector3 getSpeed()
    {
        Vector3 currentSpeed = new Vector3(0, 0, 0);
        Vector3 desiredSpeed = new Vector3(0, 0, 0);


        if (movementType == MovementType.Knocked)
        {
            // For example, a speed of 2 along (0, 1) gives (0, 2). Writing x into currentSideSpeed
            // and -y into floatingSpeed lets the easing start from the knocked velocity once
            // Normal returns.
            currentSpeed = currentKnockUpSpead * Vector3.Normalize(knockUpDirection);
            currentSideSpeed = currentSpeed.x;
            floatingSpeed=-currentSpeed.y;
        }
        else
        {
            switch (state)
            {
                //up
                case 0:
                    // Unit vector times |floatingSpeed| equals (0, -floatingSpeed), so a
                    // floatingSpeed of 1 moves down by 1 and a negative upstream value moves up.
                    desiredSpeed = Mathf.Abs(floatingSpeed) * Vector3.Normalize(new Vector3(0,-floatingSpeed, 0));
                    break;
                //upish left
                case 1:
                    // Side speed is fixed by originalMovementSpeed rather than the current
                    // floatingSpeed, and this vector is not normalized, so diagonal travel is
                    // faster than straight travel.
                    desiredSpeed = new Vector3(Mathf.Abs(originalMovementSpeed * floatingSpeedSide), -floatingSpeed, 0);
                    break;
                //left
                case 2:
                    desiredSpeed = Mathf.Abs(floatingSpeed) * Vector3.Normalize(new Vector3(0, -floatingSpeed, 0));
                    break;
                //downish left
                case 3:
                    // Normalizing and then scaling keeps the total speed at |floatingSpeed|; with
                    // 2 and a side factor of 1 this gives about (1.41, -1.41).
                    desiredSpeed = Mathf.Abs(floatingSpeed) * Vector3.Normalize(new Vector3(Mathf.Abs(fallingSpeedSide * floatingSpeed), -floatingSpeed, 0));
                    break;
                //downs
                case 4:
                    desiredSpeed = Mathf.Abs(floatingSpeed) * Vector3.Normalize(new Vector3(0, -floatingSpeed, 0));
                    break;
                //downish right
                case 5:
                    // Mirror of case 3 with negative x.
                    desiredSpeed = Mathf.Abs(floatingSpeed) * Vector3.Normalize(new Vector3(-Mathf.Abs(fallingSpeedSide * floatingSpeed), -floatingSpeed, 0));
                    break;
                //right
                case 6:
                    desiredSpeed = Mathf.Abs(floatingSpeed) * Vector3.Normalize(new Vector3(0, -floatingSpeed, 0));
                    break;
                //upish right
                case 7:
                    // Mirror of case 1 with negative x.
                    desiredSpeed = new Vector3(-Mathf.Abs(originalMovementSpeed * floatingSpeedSide), -floatingSpeed, 0);
                    break;
            }

            //vertical adapt speed
            float desiredSideSpeed = desiredSpeed.x;

            // Desired 1, current 0 and an adapt step of 0.01 add 0.01 per call; a gap within one
            // step snaps straight to the target.
            float dif = desiredSideSpeed - currentSideSpeed;
            if (dif > VerticalAdaptSpeed)
                currentSideSpeed += VerticalAdaptSpeed;
            else if (dif < -VerticalAdaptSpeed)
                currentSideSpeed -= VerticalAdaptSpeed;
            else currentSideSpeed = desiredSideSpeed;

            // Only x is eased here; y follows floatingSpeed, which the coroutines already ease.
            currentSpeed = new Vector3(currentSideSpeed, desiredSpeed.y, 0);
        }

        return currentSpeed;
    }

    void Start()
    {
        // Captured before the coroutines can change floatingSpeed.
        originalMovementSpeed = floatingSpeed;

        // Each loop waits for the end of a frame, so it steps at most once per rendered frame. Its
        // rate therefore depends on frame rate.
        StartCoroutine(ResetToNormal(0.01f));
        StartCoroutine(SetToUpstream(0.01f));
        StartCoroutine(FallingDown(0.01f));
    }

    void FixedUpdate()
    {
        // A Knocked state is left alone here; only Stream falls back, so leaving an upstream
        // restores Normal automatically.
        if (movementType == MovementType.Stream)
            movementType = MovementType.Normal;

        // Maps state 0..7 onto 0..2, since 7 / 3.5 = 2.
        CatAnimator.SetFloat("CatStateF", state / 3.5f);

        if (inRotation) {
            float angle = 0f;
            // With the defaults, 45 / 3 gives 15 fixed steps per turn.
            rotationToDO -= rotationSpeed;
            if (rotationToDO <= 0) {
                inRotation = false;
                rotationToDO = 0f;
            }
            // The angle moves from target minus direction times 45 toward the target. For example,
            // rotateright from 0 goes from 360 down to 315.
            angle = rotationTarget - rotationDirection * rotationToDO;
            transform.eulerAngles = new Vector3(0f, 0f, angle);
        }
    }

    void LateUpdate()
    {
        correctMovement = movementType;
    }

    //keep checking if you are not in something very strange
    IEnumerator OnTriggerStay2D(Collider2D other)
    {


        //wait at least one frame for it to do it's job first

        yield return new WaitForFixedUpdate();

        // Only Normal becomes Stream, so an upstream cannot cancel a knock in progress.
        if (other.gameObject.tag == "Upstream")
        {
            if (movementType == MovementType.Normal)
                movementType = MovementType.Stream;
        }
    }

    /// <summary>
    /// Upstream entry needs no action because OnTriggerStay2D handles it. Shot knocks only in the
    /// downward states 3, 4 and 5, while Bounce knocks in every state.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        //with the thing
        if (other.gameObject.tag == "Upstream")
        {
            //just wait
        }
        //if something moving, like a bird
        else if (other.gameObject.tag == "Shot")
        {
            //power diagonal direction
            switch (state)
            {
                //up
                case 0:
                    break;
                //upish left
                case 1:
                    break;
                //left
                case 2:
                    break;
                //downish left
                case 3:
                    // State 3 is knocked up and to the left.
                    movementType = MovementType.Knocked;
                    knockUpDirection = new Vector3(-1, 1, 0);
                    currentKnockUpSpead = KnockupSpeed;
                    StartCoroutine(GotShot(BounceLength));
                    break;
                //downs
                case 4:
                    movementType = MovementType.Knocked;
                    knockUpDirection = new Vector3(0, 1, 0);
                    currentKnockUpSpead = KnockupSpeed;
                    StartCoroutine(GotShot(BounceLength));
                    break;
                //downish right
                case 5:
                    movementType = MovementType.Knocked;
                    knockUpDirection = new Vector3(1, 1, 0);
                    currentKnockUpSpead = KnockupSpeed;
                    StartCoroutine(GotShot(BounceLength));
                    break;
                //right
                case 6:
                    break;
                //upish right
                case 7:
                    break;
            }

        }
        else if(other.gameObject.tag == "Bounce")
        {
            switch (state)
            {
                //up
                case 0:
                    knockUpDirection = new Vector3(0, -1, 0);
                    break;
                //upish left
                case 1:
                    knockUpDirection = new Vector3(-1, -1, 0);
                    break;
                //left
                case 2:
                    knockUpDirection = new Vector3(-1, 0, 0);
                    break;
                //downish left
                case 3:
                    knockUpDirection = new Vector3(-1, 1, 0);
                    break;
                //downs
                case 4:
                    knockUpDirection = new Vector3(0, 1, 0);
                    break;
                //downish right
                case 5:
                    knockUpDirection = new Vector3(1, 1, 0);
                    break;
                //right
                case 6:
                    knockUpDirection = new Vector3(1, 0, 0);
                    break;
                //upish right
                case 7:
                    knockUpDirection = new Vector3(1, -1, 0);
                    break;
            }
            // If state lay outside 0..7, the previous knockUpDirection would be reused.
            movementType = MovementType.Knocked;
            currentKnockUpSpead = BounceSpeed;
            StartCoroutine(GotShot(BounceLength));


        }


    }


    bool UmbrellaUp()
    {
        // States 0, 1 and 7 count as up.
        return state == 0 || state == 1 || state == 7;
    }


    IEnumerator ResetToNormal(float waitingtime)
    {
        while (true)
        {
            yield return new WaitForSeconds(waitingtime);
            yield return new WaitForEndOfFrame();

            if (movementType == MovementType.Normal && UmbrellaUp())
            {
                // Steps toward originalMovementSpeed; with a target of 1 and a step of 0.0125,
                // 0.98 becomes 0.9925 and then 1.005, which the snap below turns into 1.
                if (floatingSpeed < originalMovementSpeed) floatingSpeed += slowDownSpeed;
                else if (floatingSpeed > originalMovementSpeed) floatingSpeed -= slowDownSpeed;

                //at very low values sometimes floatingspeed becomes unstable.
                //to fix this we set floatingspeed to original when it reaches the minimum speed before becoming unstable.
                if (floatingSpeed > originalMovementSpeed - slowDownSpeed / 2.0f && floatingSpeed < originalMovementSpeed + slowDownSpeed / 2.0f)
                {
                    floatingSpeed = originalMovementSpeed;
                }
            }
        }
    }




    IEnumerator SetToUpstream(float waitingtime)
    {
        while (true)
        {
            yield return new WaitForSeconds(waitingtime);
            yield return new WaitForEndOfFrame();

            if (movementType == MovementType.Stream && UmbrellaUp())
            {
                // Targets -StreamUpSpeed, which means upward; a floatingSpeed of 1 drops by
                // speedUpSpeed per step until it snaps at -1.
                if (floatingSpeed < -StreamUpSpeed) floatingSpeed += speedUpSpeed;
                else if (floatingSpeed > -StreamUpSpeed) floatingSpeed -= speedUpSpeed;

                //at very low values sometimes floatingspeed becomes unstable.
                //to fix this we set floatingspeed to the target when it reaches the minimum speed before becoming unstable.
                if (floatingSpeed < -(StreamUpSpeed - speedUpSpeed / 2.0f ) && floatingSpeed > -(StreamUpSpeed + speedUpSpeed / 2.0f))
                {
                    floatingSpeed = -StreamUpSpeed;
                }
            }
        }
    }

    IEnumerator FallingDown(float waitingtime)
    {
        while (true)
        {
            yield return new WaitForSeconds(waitingtime);
            yield return new WaitForEndOfFrame();

            // This includes Stream, so an upstream does not lift a lowered umbrella.
            if (!UmbrellaUp() && movementType != MovementType.Knocked)
            {
                // Steps toward fallingSpeed by fallDownSpeed, snapping within half a step.
                if (floatingSpeed > fallingSpeed) floatingSpeed -= fallDownSpeed;
                else if (floatingSpeed < fallingSpeed) floatingSpeed += fallDownSpeed;

                //at very low values sometimes floatingspeed becomes unstable.
                //to fix this we set floatingspeed to the target when it reaches the minimum speed before becoming unstable.
                if (floatingSpeed > fallingSpeed - fallDownSpeed / 2.0f && floatingSpeed < fallingSpeed + fallDownSpeed / 2.0f)
                {
                    floatingSpeed = fallingSpeed;
                }
            }
        }
    }


    //push us away
    IEnumerator GotShot(float waitingtime)
    {
        // Each knock starts its own timer; only the latest knock's timer ends it.
        int knock = ++knockCount;
        // The Knocked state therefore lasts waitingtime seconds after the latest hit and then
        // becomes Normal, whatever came before it.
        yield return new WaitForSeconds(waitingtime);
        if (knock == knockCount)
            movementType = MovementType.Normal;
    }
}
