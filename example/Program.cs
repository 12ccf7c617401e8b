using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Unity.MLAgents.Sensors;

// The host's part: the robot's scene as Unity's scene holds it, run as the engine loop and the ML-Agents trainer do
public class RobotScene
{
    public List<GameObject> objects = new List<GameObject>();
    public RobotScript robot;
    public Collider ground;
    private int step;

    // Builds the robot's scene, wired as the inspector would
    public static RobotScene Build(bool trainingMode, int maxStep)
    {
        var scene = new RobotScene();
        // scene.robot is set here, ahead of every AddPart, because AddPart hands it to each part's
        // collider; a part added earlier would report to null.
        var robot = scene.robot = scene.Add(Vector3.zero).AddComponent<RobotScript>();
        robot.trainingMode = trainingMode;
        robot.MaxStep = maxStep;
        robot.part0 = scene.AddPart(0, 0.5f);
        robot.part1 = scene.AddPart(0, 1.5f);
        robot.part2 = scene.AddPart(0, 2.5f);
        robot.part3 = scene.AddPart(0, 3.5f);
        robot.gripLeft = scene.AddPart(-0.1f, 4);
        robot.gripRight = scene.AddPart(0.1f, 4);
        robot.grabCenter = scene.Add(new Vector3(0, 4.1f, 0)).transform;
        robot.cubeArea = scene.Add(Vector3.zero).AddComponent<CubeArea>();
        robot.cubeArea.cubes = new[] { scene.Add(new Vector3(1, 0.25f, 1)) };
        robot.targetPlane = scene.Add(new Vector3(1, 0, 1)).AddComponent<TargetPlane>();
        var ground = scene.Add(Vector3.zero);
        // Only a collider on an object with this tag counts as a boundary hit; the tests show an
        // untagged one costs no reward.
        ground.tag = "boundary";
        scene.ground = ground.AddComponent<Collider>();
        return scene;
    }

    // Adds an object at the given position to the scene
    private GameObject Add(Vector3 position)
    {
        var gameObject = new GameObject();
        gameObject.transform.position = position;
        objects.Add(gameObject);
        return gameObject;
    }

    // Adds a part of the robot: a body on a hinge that reports its collisions to the robot
    private Rigidbody AddPart(float x, float y)
    {
        var part = Add(new Vector3(x, y, 0));
        part.AddComponent<HingeJoint>();
        part.AddComponent<RobotPartCollider>().parentRobot = robot;
        return part.AddComponent<Rigidbody>();
    }

    // Starts the scene as Unity does: Initialize, then Start on every object, then the first episode
    public void Start()
    {
        robot.Initialize();
        foreach (var gameObject in objects)
        {
            // Start must run before the first episode: CubeArea records there the positions and
            // rotations that ResetCubes puts the cubes back to.
            gameObject.SendMessage("Start");
        }
        robot.BeginEpisode();
    }

    // One decision step on a line of input, printed with its actions, observations and reward
    public void Step(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Kept so the line can print this step's reward as the change in the total.
        var rewardBefore = robot.CumulativeReward;
        foreach (var gameObject in objects)
        {
            gameObject.SendMessage("Update");
            gameObject.SendMessage("FixedUpdate");
        }
        if (words.Contains("boundary"))
        {
            // A "boundary" word stands for part3 touching the ground, raised before the
            // observations and actions of this step.
            robot.part3.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = ground });
        }
        // Observations are taken before the actions apply, so the printed ones are those the
        // decision saw.
        var sensor = new VectorSensor();
        robot.CollectObservations(sensor);
        var actions = new float[6];
        if (robot.trainingMode)
        {
            // The array has as many actions as the line has numbers; a word that is neither a
            // number nor "boundary" makes float.Parse throw.
            actions = words.Where(word => word != "boundary").Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
        }
        else
        {
            // Each word is a key held in this step; GetKeyDown compares it with the previous
            // step's keys.
            Input.SetKeys(words);
            robot.Heuristic(actions);
        }
        robot.OnActionReceived(actions);
        step++;
        Console.WriteLine($"step {step} actions {Format(actions)} observations {Format(sensor.observations)} reward {Format(robot.CumulativeReward - rewardBefore)} total {Format(robot.CumulativeReward)}");
        // MaxStep 0 never ends an episode; otherwise step counts across episodes, so with MaxStep
        // 5 it ends after steps 5, 10, 15 and so on.
        if (robot.MaxStep > 0 && step % robot.MaxStep == 0)
        {
            Console.WriteLine("episode ended");
            robot.BeginEpisode();
        }
    }

    // Writes numbers for the console
    private static string Format(params IEnumerable<float> values) => string.Join(" ", values.Select(value => value.ToString("0.###", CultureInfo.InvariantCulture)));

    // Runs the scene on standard input, one line a decision step
    public static void Main(string[] args)
    {
        // Training needs exactly "--training N"; any other arguments run on keys with MaxStep 0.
        var training = args.Length == 2 && args[0] == "--training";
        var scene = Build(training, training ? int.Parse(args[1]) : 0);
        scene.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            scene.Step(line);
        }
    }
}
