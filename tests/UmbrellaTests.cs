/*
 * Drives Umbrella through the example's scene and checks it after counted Engine steps by reading
 * getState, the transform's z angle, getSpeed, floatingSpeed and the animator's CatStateF. Some
 * tests steer with rotateleft, rotateright, smallBounce and tagged triggers; others write
 * umbrella.state directly to start from a given state. The assembly attribute turns off parallel
 * runs because Engine's scene, and the console that one test redirects, are shared across the
 * whole process.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's scene anew and steps it through the stand-in's loop.
public class UmbrellaTests
{
    readonly GameObject cat;
    readonly Umbrella umbrella;
    Vector3 speed;

    public UmbrellaTests()
    {
        // Engine keeps objects and routines in static lists, so without this reset each test would
        // also step the behaviours left by earlier tests.
        Engine.Reset();
        cat = new GameObject();
        umbrella = cat.AddComponent<Umbrella>();
        umbrella.CatAnimator = cat.AddComponent<Animator>();
        GameObject camera = new GameObject { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<mousePos>();
    }

    float Z => umbrella.transform.eulerAngles.z;

    // As the example's step: a mover asks getSpeed() once a step.
    void Step(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Step();
            speed = umbrella.getSpeed();
        }
    }

    Collider2D Enter(string tag)
    {
        // The collider stays in the cat's trigger list until Engine.Exit, so the cat is sent
        // OnTriggerStay2D with it on every later step.
        Collider2D trigger = new GameObject { tag = tag }.AddComponent<Collider2D>();
        Engine.Enter(cat, trigger);
        return trigger;
    }

    [Fact]
    public void TurningRightReachesTheNextStateIn15Steps()
    {
        umbrella.rotateright();
        // The turn moves z by 3 degrees a step: 14 steps take it from 0 to -42, which wraps to
        // 318, and the 15th lands on 315 as the state becomes 45.
        Step(14);
        Assert.Equal(318, Z, 3);
        Step(1);
        Assert.Equal(45, umbrella.getState());
        Assert.Equal(315, Z);
        Assert.Equal(1 / 3.5f, umbrella.CatAnimator.GetFloat("CatStateF"));
    }

    [Fact]
    public void TurnedSidewaysTheCatFalls()
    {
        umbrella.rotateright();
        Step(15);
        umbrella.rotateright();
        Step(60);
        Assert.Equal(2, umbrella.floatingSpeed);
        Assert.Equal("(0.00, -2.00, 0.00)", speed.ToString());
    }

    [Fact]
    public void AnUpdraftLiftsTheCatUntilItLeaves()
    {
        Collider2D updraft = Enter("Upstream");
        Step(200);
        Assert.Equal(-1, umbrella.floatingSpeed);
        Assert.Equal("(0.00, 1.00, 0.00)", speed.ToString());
        Engine.Exit(cat, updraft);
        Step(200);
        Assert.Equal(1, umbrella.floatingSpeed);
    }

    [Fact]
    public void AShotKnocksADownwardUmbrellaUp()
    {
        for (int i = 0; i < 4; i++)
        {
            umbrella.rotateright();
            Step(15);
        }
        Enter("Shot");
        Step(1);
        Assert.Equal("(0.00, 2.00, 0.00)", speed.ToString());
    }

    [Fact]
    public void ThePointerIsLoggedAsAWorldPoint()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // These are the screen's top-right corner. Through Camera.ScreenToWorldPoint, (1920 - 960)
        // × 5/540 ≈ 8.89 and (1080 - 540) × 5/540 = 5. The test reads the point from the captured
        // console.
        Input.mousePosition = new Vector3(1920, 1080, 0);
        Step(1);
        Console.SetOut(console);
        Assert.Equal("(8.89, 5.00, 0.00)", log.ToString().Trim());
    }

    [Fact]
    public void TurnsWrapBetweenTheLastStateAndUp()
    {
        // A left turn from the start gives state 315 while z reads 45, so the state number and the
        // angle run in opposite directions; the right turn afterwards wraps the state from 315
        // back to 0.
        umbrella.rotateleft();
        Step(15);
        Assert.Equal(315, umbrella.getState());
        Assert.Equal(45, Z);
        Assert.Equal(2, umbrella.CatAnimator.GetFloat("CatStateF"));
        umbrella.rotateright();
        Step(15);
        Assert.Equal(0, umbrella.getState());
        Assert.Equal(0, Z);
    }

    [Fact]
    public void ATurnAskedDuringAnotherIsIgnored()
    {
        umbrella.rotateright();
        Step(1);
        // Both asks come one step into the first turn, and the test expects them to be dropped:
        // after 15 steps in all, the state and angle match a single right turn.
        umbrella.rotateright();
        umbrella.rotateleft();
        Step(14);
        Assert.Equal(45, umbrella.getState());
        Assert.Equal(315, Z);
    }

    [Theory]
    [InlineData(0, "(0.00, -1.00, 0.00)")]
    [InlineData(1, "(1.00, -1.00, 0.00)")]
    [InlineData(2, "(0.00, -2.00, 0.00)")]
    [InlineData(3, "(1.41, -1.41, 0.00)")]
    [InlineData(4, "(0.00, -2.00, 0.00)")]
    [InlineData(5, "(-1.41, -1.41, 0.00)")]
    [InlineData(6, "(0.00, -2.00, 0.00)")]
    [InlineData(7, "(-1.00, -1.00, 0.00)")]
    public void EachStateSettlesAtItsSpeed(int state, string expected)
    {
        umbrella.state = state;
        Step(200);
        Assert.Equal(expected, speed.ToString());
    }

    [Fact]
    public void TheSidewaysSpeedEasesByVerticalAdaptSpeedACall()
    {
        umbrella.state = 1;
        // x moves 0.01 a step, so one step gives 0.01 and x is expected to reach 1 within the next
        // 100.
        Step(1);
        Assert.Equal(0.01f, speed.x);
        Step(100);
        Assert.Equal(1, speed.x);
    }

    [Fact]
    public void FloatingSpeedEasesToFallingSpeedAndBackWhileUp()
    {
        umbrella.state = 2;
        Step(2);
        Assert.Equal(1.025, umbrella.floatingSpeed, 4);
        Step(40);
        Assert.Equal(2, umbrella.floatingSpeed);
        // Having reached 2 within 42 steps, one step in state 0 lowers it by 0.0125, and the test
        // expects 1 again within 80 more steps.
        umbrella.state = 0;
        Step(1);
        Assert.Equal(1.9875, umbrella.floatingSpeed, 4);
        Step(80);
        Assert.Equal(1, umbrella.floatingSpeed);
    }

    [Fact]
    public void AnUpdraftLiftsNothingUnlessTheUmbrellaIsUp()
    {
        umbrella.state = 2;
        Enter("Upstream");
        Step(100);
        Assert.Equal(2, umbrella.floatingSpeed);
    }

    [Theory]
    [InlineData("Shot", 0, "(0.00, -1.00, 0.00)")]
    [InlineData("Shot", 1, "(0.01, -1.00, 0.00)")]
    [InlineData("Shot", 2, "(0.00, -1.00, 0.00)")]
    [InlineData("Shot", 3, "(-1.41, 1.41, 0.00)")]
    [InlineData("Shot", 4, "(0.00, 2.00, 0.00)")]
    [InlineData("Shot", 5, "(1.41, 1.41, 0.00)")]
    [InlineData("Shot", 6, "(0.00, -1.00, 0.00)")]
    [InlineData("Shot", 7, "(-0.01, -1.00, 0.00)")]
    [InlineData("Bounce", 0, "(0.00, -2.00, 0.00)")]
    [InlineData("Bounce", 1, "(-1.41, -1.41, 0.00)")]
    [InlineData("Bounce", 2, "(-2.00, 0.00, 0.00)")]
    [InlineData("Bounce", 3, "(-1.41, 1.41, 0.00)")]
    [InlineData("Bounce", 4, "(0.00, 2.00, 0.00)")]
    [InlineData("Bounce", 5, "(1.41, 1.41, 0.00)")]
    [InlineData("Bounce", 6, "(2.00, 0.00, 0.00)")]
    [InlineData("Bounce", 7, "(1.41, -1.41, 0.00)")]
    public void KnocksFollowTheState(string tag, int state, string expected)
    {
        umbrella.state = state;
        Enter(tag);
        Step(1);
        Assert.Equal(expected, speed.ToString());
    }

    [Fact]
    public void AWallKnocksAlongDoubledYForBounceLength()
    {
        Step(1);
        umbrella.smallBounce(new Vector3(1, 1, 0));
        Step(99);
        // (1.79, 3.58) is 4 times the unit vector of (1, 2), the wall vector with y doubled: 4/√5
        // ≈ 1.79 and 8/√5 ≈ 3.58. The 100th step is the first to lower it.
        Assert.Equal("(1.79, 3.58, 0.00)", speed.ToString());
        Step(1);
        Assert.Equal("(1.78, 3.57, 0.00)", speed.ToString());
    }

    [Fact]
    public void ALaterKnockLastsItsFullBounceLength()
    {
        Step(1);
        umbrella.smallBounce(new Vector3(1, 0, 0));
        Step(75);
        umbrella.smallBounce(new Vector3(0, 1, 0));
        Step(99);
        // The second knock comes 75 steps into the first. Ninety-nine steps after it, the speed is
        // exactly 4 times the unit vector of (0, 2), so the later knock alone is expected to hold
        // for its full length.
        Assert.Equal("(0.00, 4.00, 0.00)", speed.ToString());
    }

    [Fact]
    public void AfterAKnockTheFloatSettlesAtItsRestSpeed()
    {
        umbrella.smallBounce(new Vector3(1, 2, 0));
        Step(500);
        Assert.Equal(1, umbrella.floatingSpeed);
    }
}
