using System.Linq;
using UnityEngine;
using Xunit;

public class RobotTests
{
    // Builds the example's scene and starts it as the example does
    static RobotScene Started(bool trainingMode = true)
    {
        var scene = RobotScene.Build(trainingMode, 5);
        scene.Start();
        return scene;
    }

    // The robot's six bodies
    static Rigidbody[] Bodies(RobotScript robot) => new[] { robot.part0, robot.part1, robot.part2, robot.part3, robot.gripLeft, robot.gripRight };

    [Fact]
    public void SetUpKeepsMaxStepOnlyInTrainingAndGathersTheHinges()
    {
        Assert.Equal(0, Started(false).robot.MaxStep);
        var robot = Started().robot;
        Assert.Equal(5, robot.MaxStep);
        Assert.Equal(Bodies(robot).Select(body => body.GetComponent<HingeJoint>()), robot.hinges);
    }
}
