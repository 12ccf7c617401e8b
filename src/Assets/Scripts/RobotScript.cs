/*
 * Drives a six-jointed robot arm as an ML-Agents agent that learns to bring its tip towards the
 * first cube in a CubeArea. Each action applies one torque per joint, scaled by the joint's mass
 * and the shared torque value. Reward comes from closing the distance between the grab point and
 * the cube, plus a bonus tier picked by that distance. Observations are each hinge's angle and
 * velocity rescaled by fixed per-joint bounds. RobotPartCollider sits on the arm's parts and
 * routes touches with "boundary"-tagged colliders into a small penalty on the parent agent.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;

/// <summary>
/// Needs parentRobot assigned; without it, the first boundary contact throws a null reference.
/// </summary>
public class RobotPartCollider : MonoBehaviour
{
    public RobotScript parentRobot;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Only the other collider's tag is checked, so any part carrying this script can trigger the
    /// penalty, once per new contact.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        // If the robot collides with the boundary
        if (collision.collider.CompareTag("boundary")) {
            parentRobot.OnCollisionWithGround();
        }
    }
}


public class RobotScript : Agent
{
    /// <summary>
    /// Scales every torque; the applied torque is action times this value times the part's mass.
    /// </summary>
    public float torque = 80f;
    public float friction = 0.5f;
    public float drag = 0.1f;
    public float angDrag = 0.01f;

    public bool gravityON;

    public CubeArea cubeArea;
    public TargetPlane targetPlane;

    [Tooltip("Whether this is taining mode or gameplay mode")]
    public bool trainingMode;

    [Tooltip("Transform at the tip of the robot")]
    public Transform grabCenter;


    [Tooltip("The agennts camera")]
    public Camera agentCamera;

    /// <summary>
    /// These six bodies share one index order with rbs, hinges, the bounds arrays and the action
    /// vector: base, three arm links, left grip, right grip.
    /// </summary>
    public Rigidbody part0, part1, part2, part3, gripLeft, gripRight;

    /// <summary>
    /// Must match the length of the action vector, since OnActionReceived reads indices 0 to 5.
    /// </summary>
    private int action_size = 6;
    private bool hasGrippedBlock;
    private Rigidbody[] rbs;


    public float RewardReceived = 0;

    /// <summary>
    /// Toggled by the heuristic and kept across frames, so the gripper stays open or closed until
    /// the key is pressed again.
    /// </summary>
    public bool grip = false;
    private bool frozen = false;
    private long nth_action = 0;

    private float[] actionVector;
    /// <summary>
    /// Distance from the previous step; OnActionReceived compares it with the new distance and then
    /// overwrites it.
    /// </summary>
    private float distanceToCube;

    public HingeJoint[] hinges;

    private NormBounds[] jointPositionNormBounds;
    private NormBounds[] jointVelocityNormBounds;

    private Vector3 part0StartPosition;
    private Quaternion part0StartRotation;
    private Vector3 part1StartPosition;
    private Quaternion part1StartRotation;
    private Vector3 part2StartPosition;
    private Quaternion part2StartRotation;
    private Vector3 part3StartPosition;
    private Quaternion part3StartRotation;

    // Called before initializing all of the agents (comes first in programm flow)
    public override void Initialize()
    {
        base.Initialize();
        // A MaxStep of 0 means the agent never ends an episode by step count, so outside training
        // an episode runs until ended elsewhere.
        if (!trainingMode) MaxStep = 0;

        actionVector = new float[action_size];
        // Only allocated here; Start fills it, so Initialize has to run before Start.
        hinges = new HingeJoint[6];
        // Angle ranges in degrees per joint, in the shared index order; the second range is
        // asymmetric to fit the shifted angle produced in CollectObservations.
        jointPositionNormBounds = new NormBounds[] {
            new NormBounds(-180,180),
            new NormBounds(-200, 50),
            new NormBounds(-20, 160),
            new NormBounds(-20, 160),
            new NormBounds(-20, 20),
            new NormBounds(-20, 20)
        };

        // Velocity ranges per joint; a reading outside a range normalizes past plus or minus 1
        // rather than being clamped.
        jointVelocityNormBounds = new NormBounds[] {
            new NormBounds(-70, 70),
            new NormBounds(-160, 160),
            new NormBounds(-200, 200),
            new NormBounds(-100, 100),
            new NormBounds(-1, 1),
            new NormBounds(-1, 1)
        };
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Start");
        // Built here rather than in Initialize, so the public part references must already be
        // assigned before the first frame.
        rbs = new Rigidbody[6];
        rbs[0] = part0;
        rbs[1] = part1;
        rbs[2] = part2;
        rbs[3] = part3;
        rbs[4] = gripLeft;
        rbs[5] = gripRight;
        // Only the four arm links have their pose captured; the grip bodies are not saved or
        // restored.
        part0StartRotation = part0.transform.rotation;
        part0StartPosition = part0.transform.position;
        part1StartRotation = part1.transform.rotation;
        part1StartPosition = part1.transform.position;
        part2StartRotation = part2.transform.rotation;
        part2StartPosition = part2.transform.position;
        part3StartRotation = part3.transform.rotation;
        part3StartPosition = part3.transform.position;
        hinges[0] = part0.GetComponent<HingeJoint>();
        hinges[1] = part1.GetComponent<HingeJoint>();
        hinges[2] = part2.GetComponent<HingeJoint>();
        hinges[3] = part3.GetComponent<HingeJoint>();
        hinges[4] = gripLeft.GetComponent<HingeJoint>();
        hinges[5] = gripRight.GetComponent<HingeJoint>();
    }

    // Every time an episode is started while training
    public override void OnEpisodeBegin()
    {
        base.OnEpisodeBegin();
        
        // Cubes are reset before the arm so the new episode starts with both in place.
        cubeArea.ResetCubes();
        goIntoStartingPosition();
    }

    /// <summary>
    /// Puts the links back by setting transforms directly and clears angular velocity, so no
    /// leftover spin carries into the next episode.
    /// </summary>
    void goIntoStartingPosition()
    {
        part0.angularVelocity = Vector3.zero;
        part0.transform.position = part0StartPosition;
        part0.transform.rotation = part0StartRotation;
        part1.angularVelocity = Vector3.zero;
        part1.transform.position = part1StartPosition;
        part1.transform.rotation = part1StartRotation;
        part2.angularVelocity = Vector3.zero;
        part2.transform.position = part2StartPosition;
        part2.transform.rotation = part2StartRotation;
        part3.angularVelocity = Vector3.zero;
        part3.transform.position = part3StartPosition;
        part3.transform.rotation = part3StartRotation;
        gripLeft.angularVelocity = Vector3.zero;
        gripRight.angularVelocity = Vector3.zero;
    }

    // Called on a new episode, after OnEpisodeBegin, but also on each decision. Uses the AI chosen Action set 
    public override void OnActionReceived(float[] vectorAction)
    {
        base.OnActionReceived(vectorAction);
        nth_action++;

        // Keeps the caller's array itself, so indices 0 to 5 must be present.
        actionVector = vectorAction;



        // Reapplied on every action, so toggling gravityON in the inspector takes effect at the
        // next decision.
        if (gravityON)
        {
            foreach (var rb in rbs)
            {
                rb.useGravity = true;
            }
        }
        else
        {
            foreach (var rb in rbs)
            {
                rb.useGravity = false;
            }
        }


        // Add friction to each part.
        foreach (var rb in rbs)
        {
            // Also rewritten on every action, so edits to drag and angDrag apply while running.
            rb.drag = drag;
            rb.angularDrag = angDrag;
        }


        // Args: 1: Direction of force (Act[0], forward towards goal). 2: Magnitude of force. 3: The mass of the object we apply force to. Ignoring this parameter will yield same result for all masses.
        part0.AddTorque(actionVector[0] * torque * part0.mass * part0.transform.forward);
        part1.AddTorque(actionVector[1] * torque * part1.mass * part1.transform.forward);
        part2.AddTorque(actionVector[2] * torque * part2.mass * part2.transform.forward);

        // This link turns about its right axis, unlike the other five parts.
        part3.AddTorque(actionVector[3] * torque * part3.mass * part3.transform.right);

        gripLeft.AddTorque(actionVector[4] * torque * gripLeft.mass * gripLeft.transform.forward);
        gripRight.AddTorque(actionVector[5] * torque * gripRight.mass * gripRight.transform.forward);

        // Only the first cube in the area is used as the goal.
        var distToCube = Vector3.Distance(grabCenter.position, cubeArea.cubes[0].transform.position);

        // Pays for progress: moving from 0.5 to 0.4 away earns 0.4 × 0.1 = 0.04, and moving away
        // costs the same amount.
        AddReward(0.4f * (distanceToCube - distToCube));

        // The bonus tier is chosen from the previous step's distance, since distanceToCube is
        // updated only below; at 0.3 the second branch gives 0.04.
        if (distanceToCube < 0.2f)
        {
            AddReward(0.1f);
        }
        else if (distanceToCube < 0.4f)
        {
            AddReward(0.04f);
        }
        else if (distanceToCube < 1.4f)
        {
            AddReward(0.02f);
        }

        distanceToCube = distToCube;

    }

    private void FixedUpdate()
    {
        
    }
    // Update is called once per frame
    void Update()
    {
        Debug.DrawLine(part3.transform.position, part3.transform.position + part3.transform.forward * 100);
    }

    // Called when no decisions need to be made - Running the game without training, while testing
    public override void Heuristic(float[] actionsOut)
    {
        base.Heuristic(actionsOut);
        // Keys for one joint are checked in turn, so if both keys are held the later one wins (for
        // example "d" over "a").
        if (Input.GetKey("a"))
        {
            actionsOut[0] = -1f;
        }
        if (Input.GetKey("d"))
        {
            actionsOut[0] = 1f;
        }

        if (Input.GetKey("w"))
        {
            actionsOut[1] = -1f;
        }
        if (Input.GetKey("s"))
        {
            actionsOut[1] = 1f;
        }

        if (Input.GetKey("q"))
        {
            actionsOut[2] = -1f;
        }
        if (Input.GetKey("e"))
        {
            actionsOut[2] = 1f;
        }

        if (Input.GetKey("y"))
        {
            actionsOut[3] = -1f;
        }

        if (Input.GetKey("c"))
        {
            actionsOut[3] = 1f;
        }

        // GetKeyDown fires once per press, so holding "x" toggles the grip only once.
        if (Input.GetKeyDown("x"))
        {
            grip = !grip;
        }
    
        // Both grip fingers always get the same command, fully one way or the other.
        if (grip)
        {
            actionsOut[4] = 1f;
            actionsOut[5] = 1f;
        } else
        {
            actionsOut[4] = -1f;
            actionsOut[5] = -1f;
        }

    }

    // Collect observations return vector observations with the length given as 'vector_observation_space_size':
    // AI observes these variables before making its decisions
    public override void CollectObservations(VectorSensor sensor)
    {
        float tempAngle = 0f;

        // Hinge angles above 150 are shifted down by 360 so the range stays continuous; 170
        // becomes -190, inside this joint's -200 to 50 bounds.
        if (hinges[1].angle > 150)
        {
            tempAngle = hinges[1].angle - 360;
        }
        else
        {
            tempAngle = hinges[1].angle;
        }
        // Twelve values in total are sent: six angles, then six velocities.
        float[] anglesNormalized = new float[6];
        anglesNormalized[0] = normalize(hinges[0].angle, jointPositionNormBounds[0]);
        anglesNormalized[1] = normalize(tempAngle, jointPositionNormBounds[1]);
        anglesNormalized[2] = normalize(hinges[2].angle, jointPositionNormBounds[2]);
        anglesNormalized[3] = normalize(hinges[3].angle, jointPositionNormBounds[3]);
        anglesNormalized[4] = normalize(hinges[4].angle, jointPositionNormBounds[4]);
        anglesNormalized[5] = normalize(hinges[5].angle, jointPositionNormBounds[5]);

        float[] velocitiesNormalized = new float[6];
        velocitiesNormalized[0] = normalize(hinges[0].velocity, jointVelocityNormBounds[0]);
        velocitiesNormalized[1] = normalize(hinges[1].velocity, jointVelocityNormBounds[1]);
        velocitiesNormalized[2] = normalize(hinges[2].velocity, jointVelocityNormBounds[2]);
        velocitiesNormalized[3] = normalize(hinges[3].velocity, jointVelocityNormBounds[3]);
        velocitiesNormalized[4] = normalize(hinges[4].velocity, jointVelocityNormBounds[4]);
        velocitiesNormalized[5] = normalize(hinges[5].velocity, jointVelocityNormBounds[5]);

        sensor.AddObservation(anglesNormalized);
        sensor.AddObservation(velocitiesNormalized);

        base.CollectObservations(sensor);
    }

    /// <summary>
    /// Maps min to 1 and max to -1, reversing direction; with bounds -20 to 160, 70 gives 1 -
    /// (90/180) × 2 = 0.
    /// </summary>
    private static float normalize(float input, NormBounds inBounds)
    {
        return 1 - (input - inBounds.min) / (inBounds.max - inBounds.min) * 2;
    }

    // This Function is called when a collision happens with the ground
    public void OnCollisionWithGround()
    {
        // Called from RobotPartCollider on each new boundary contact, so a part that bounces
        // repeatedly is penalised each time.
        AddReward(-0.05f);
    }
}
