/*
 * Runs RobotScript inside the example's host scene and checks its agent behavior: setup, episode
 * reset, actions, rewards, heuristic keys, observations, collisions and the target plane. Each
 * test builds a fresh scene through Started, then calls the agent's methods directly or through
 * SendMessage and RobotScene.Step, and reads back bodies, hinges, observations or
 * CumulativeReward. Input's held keys are static, so they carry from one SetKeys call to the next.
 */
using System.Linq;
using UnityEngine;
using Unity.MLAgents.Sensors;
using Xunit;

public class RobotTests
{
    // Builds the example's scene and starts it as the example does
    static RobotScene Started(bool trainingMode = true)
    {
        // Max step 5 lets the training case check that it is kept; Start ends by beginning an
        // episode, so CumulativeReward starts at 0.
        var scene = RobotScene.Build(trainingMode, 5);
        scene.Start();
        return scene;
    }

    // The robot's six bodies
    static Rigidbody[] Bodies(RobotScript robot) => new[] { robot.part0, robot.part1, robot.part2, robot.part3, robot.gripLeft, robot.gripRight };

    [Fact]
    public void SetUpKeepsMaxStepOnlyInTrainingAndGathersTheHinges()
    {
        // Without training mode, MaxStep is expected to be 0 even though Build set it to 5.
        Assert.Equal(0, Started(false).robot.MaxStep);
        var robot = Started().robot;
        Assert.Equal(5, robot.MaxStep);
        // The hinges are expected in body order: part0 to part3, then gripLeft and gripRight.
        Assert.Equal(Bodies(robot).Select(body => body.GetComponent<HingeJoint>()), robot.hinges);
    }

    [Fact]
    public void EpisodeBeginPutsPartsAndCubeBack()
    {
        var robot = Started().robot;
        // Only the four arm parts and the cube are moved, but all six bodies get a spin, and every
        // spin is expected to be cleared.
        var moved = Bodies(robot).Take(4).Select(body => body.transform).Append(robot.cubeArea.cubes[0].transform).ToArray();
        var positions = moved.Select(place => place.position).ToArray();
        foreach (var place in moved)
        {
            place.position = new Vector3(9, 9, 9);
            place.rotation = new Quaternion(0, 1, 0, 0);
        }
        foreach (var body in Bodies(robot))
        {
            body.angularVelocity = new Vector3(1, 2, 3);
        }
        robot.OnEpisodeBegin();
        Assert.Equal(positions, moved.Select(place => place.position));
        Assert.All(moved, place => Assert.Equal(Quaternion.identity, place.rotation));
        Assert.All(Bodies(robot), body => Assert.Equal(Vector3.zero, body.angularVelocity));
    }

    [Fact]
    public void ActionsTurnEachBodyAndSetGravityAndDrag()
    {
        var robot = Started().robot;
        var bodies = Bodies(robot);
        robot.part1.mass = 2;
        robot.gravityON = false;
        robot.OnActionReceived(new float[] { 1, 2, 3, 4, 5, 6 });
        Assert.All(bodies, body => Assert.Equal((false, 0.1f, 0.01f), (body.useGravity, body.drag, body.angularDrag)));
        for (int i = 0; i < 6; i++)
        {
            // The expected turn is the action times 80 times 0.02, so action 1 on part0 gives 1.6;
            // part3 turns about x, the others about z, and part1's mass of 2 is expected not to
            // change its turn.
            var turn = (i + 1) * 80 * 0.02f;
            Assert.Equal(i == 3 ? new Vector3(turn, 0, 0) : new Vector3(0, 0, turn), bodies[i].angularVelocity);
        }
        robot.gravityON = true;
        robot.OnActionReceived(new float[6]);
        Assert.All(bodies, body => Assert.True(body.useGravity));
    }

    [Fact]
    public void ApproachRewardAddsTheBonusOfTheLastDistance()
    {
        // Expected reward is 0.4 times the drop in distance plus a bonus by distance; the first
        // step, from 0 to 0.1, gives 0.4 * -0.1 + 0.1 = 0.06.
        float[] distances = { 0.1f, 0.3f, 1f, 2f, 3f }, bonuses = { 0.1f, 0.1f, 0.04f, 0.02f, 0 };
        float last = 0;
        var robot = Started().robot;
        var cube = robot.cubeArea.cubes[0].transform.position;
        for (int i = 0; i < 5; i++)
        {
            var before = robot.CumulativeReward;
            robot.grabCenter.position = cube + new Vector3(0, distances[i], 0);
            robot.OnActionReceived(new float[6]);
            Assert.Equal(0.4 * (last - distances[i]) + bonuses[i], robot.CumulativeReward - before, 4);
            last = distances[i];
        }
    }

    [Fact]
    public void KeysSetTheActionsAndXTogglesTheGripWhenPressed()
    {
        var robot = Started(false).robot;
        // The actions the heuristic makes while the keys are held
        float[] Act(params string[] keys)
        {
            Input.SetKeys(keys);
            var actions = new float[6];
            robot.Heuristic(actions);
            // Both grips are expected to get the same action.
            Assert.Equal(actions[4], actions[5]);
            return actions;
        }
        var pairs = new[] { "a", "d", "w", "s", "q", "e", "y", "c" };
        for (int i = 0; i < 8; i++)
        {
            // Each key pair drives one action: the first key gives -1 and the second gives 1, so a
            // and d set action 0 and y and c set action 3.
            Assert.Equal(i % 2 == 0 ? -1 : 1, Act(pairs[i])[i / 2]);
        }
        // The grip starts at -1 and flips only when x is newly pressed, so holding x over two
        // calls keeps it at 1.
        Assert.Equal(new[] { -1f, 1, 1, 1, -1 }, new[] { Act(), Act("x"), Act("x"), Act(), Act("x") }.Select(actions => actions[4]));
    }

    [Fact]
    public void ObservationsAreTheNormalizedHingeAnglesThenVelocities()
    {
        var robot = Started().robot;
        float[] angles = { 90, 160, 70, -20, 20, 0 }, velocities = { 35, -160, 0, 50, 1, -1 };
        for (int i = 0; i < 6; i++)
        {
            robot.hinges[i].angle = angles[i];
            robot.hinges[i].velocity = velocities[i];
        }
        var sensor = new VectorSensor();
        robot.CollectObservations(sensor);
        Assert.Equal(new[] { -0.5f, 1, 0, 1, -1, 0, -0.5f, 1, 0, -0.5f, -1, 1 }, sensor.observations);
        robot.hinges[1].angle = 150;
        sensor = new VectorSensor();
        robot.CollectObservations(sensor);
        // A fresh sensor is needed because observations are appended; hinge 1 at 150 is expected
        // to give -1.8, outside [-1, 1].
        Assert.Equal(-1.8, sensor.observations[1], 4);
    }

    [Fact]
    public void TouchingOnlyTheBoundaryCostsReward()
    {
        var scene = Started();
        var collision = new Collision { collider = scene.ground };
        // The ground is tagged "boundary", so this touch is expected to cost 0.05.
        scene.robot.part3.gameObject.SendMessage("OnCollisionEnter", collision);
        Assert.Equal(-0.05f, scene.robot.CumulativeReward);
        // Once the tag is gone, the same touch is expected to cost nothing.
        scene.ground.gameObject.tag = "Untagged";
        scene.robot.part3.gameObject.SendMessage("OnCollisionEnter", collision);
        Assert.Equal(-0.05f, scene.robot.CumulativeReward);
    }

    [Fact]
    public void TargetPlaneFollowsItsPositionEachPhysicsStep()
    {
        var scene = Started();
        var plane = scene.robot.targetPlane;
        plane.transform.position = new Vector3(2, 0, 3);
        // Step runs Update and FixedUpdate on every object; in training mode the six zeros are its
        // actions.
        scene.Step("0 0 0 0 0 0");
        Assert.Equal(plane.transform.position, plane.centerPosition);
    }
}
