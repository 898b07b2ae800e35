/*
 * Tests one environment built by Program.BuildEnvironment with no parent and advanced through
 * EngineLoop, as the host does. The checks cover motion from trainer actions and held keys,
 * per-step rewards, the ways an episode ends, and the observation's fields. They also cover where
 * a reset puts the agent and the coin. The expected numbers follow from the 0.02 s fixed step: 5
 * units/s forward, 2.5 backward and 180 deg/s of turn. Rewards are -0.005 per step, +10 for the
 * coin, -2 at the step limit and -5 for leaving the platform.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The keyboard stand-in is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// J1 to J5: one environment as the start builds it, stepped by the stand-in's loop.
public class EnvironmentTests
{
    /// <summary>
    /// A non-zero centre shows that positions are world positions. Distances are therefore taken
    /// from this point, not from the origin.
    /// </summary>
    static readonly Vector3 centre = new Vector3(60f, 0f, 0f);

    static PathfindingEnvController NewEnvironment(bool playerInput = false)
    {
        // With a null parent the environment is its own root, so RunFixedStep drives only its
        // scripts. No manager sets EnvId, and MaxEpisodeSteps keeps its default, which the tests
        // expect to be 1000.
        GameObject env = Program.BuildEnvironment(null, centre, playerInput);
        // This first step also runs one FixedUpdate. The reset that follows makes the episode
        // start from zero steps anyway.
        EngineLoop.RunFixedStep(env); // Start: the first reset
        PathfindingEnvController controller = env.GetComponent<PathfindingEnvController>();
        controller.ResetEnvironment(1f); // coin 24 away, so no episode ends by chance
        return controller;
    }

    static void Steps(PathfindingEnvController env, int count)
    {
        // The loop reads the keyboard before the scripts run and releases the keys after them. A
        // key pressed before a call is therefore held for exactly one step.
        for (int i = 0; i < count; i++) EngineLoop.RunFixedStep(env.gameObject);
    }

    /// <summary>
    /// Yaw in degrees, with +Z at 0 and +X at +90, in the range -180 to 180.
    /// </summary>
    static double Heading(Vector3 forward) => Math.Atan2(forward.x, forward.z) * 180.0 / Math.PI;

    // One fixed step with the given keys held: how far the agent went along its heading, and how
    // many degrees it turned.
    static (float moved, float turned) StepOnce(PathfindingEnvController env, params ConsoleKey[] keys)
    {
        Transform agent = env.agent.transform;
        Vector3 start = agent.position;
        Vector3 forward = agent.forward;
        foreach (ConsoleKey key in keys) Input.PressKey(key);
        Steps(env, 1);
        Vector3 moved = agent.position - start;
        // The difference is wrapped into -180 to 180. For example, going from 179 to -179 gives
        // (-358 + 540) % 360 - 180 = 2 degrees, not -358.
        double turned = (Heading(agent.forward) - Heading(forward) + 540.0) % 360.0 - 180.0;
        // This is a dot product with the starting forward vector, so sideways movement does not
        // count.
        return (moved.x * forward.x + moved.y * forward.y + moved.z * forward.z, (float)turned);
    }

    /// <summary>
    /// The two values count as equal once both are rounded to 3 decimal places.
    /// </summary>
    static void AssertNear(float expected, float actual) => Assert.Equal(expected, actual, 3);

    [Fact]
    public void TrainerActionDrivesTheAgentEachStep()
    {
        PathfindingEnvController env = NewEnvironment();
        // The stored action keeps driving the agent on every later step. Both loop passes
        // therefore see the same movement.
        env.Step(new[] { 1f, 0.5f });
        for (int i = 0; i < 2; i++)
        {
            (float moved, float turned) = StepOnce(env);
            AssertNear(0.1f, moved); // 5 units/s for 0.02 s
            AssertNear(1.8f, turned); // half of 180 deg/s for 0.02 s
        }
    }

    [Fact]
    public void ActionsAreClampedBackwardIsSlowerAndShortActionsStop()
    {
        PathfindingEnvController env = NewEnvironment();
        // Values outside -1 to 1 are clamped. A turn of -5 acts as -1: -180 deg/s × 0.02 s = -3.6
        // degrees.
        env.agent.SetContinuousAction(new[] { 5f, -5f });
        (float moved, float turned) = StepOnce(env);
        AssertNear(0.1f, moved);
        AssertNear(-3.6f, turned);

        // A full backward action moves 2.5 units/s × 0.02 s = 0.05, half the forward speed.
        env.agent.SetContinuousAction(new[] { -1f, 0f });
        AssertNear(-0.05f, StepOnce(env).moved);

        // Both a one-element action and a null action replace the full action set just before.
        // They do not leave it in effect.
        foreach (float[] stop in new[] { new[] { 1f }, null })
        {
            env.agent.SetContinuousAction(new[] { 1f, 1f });
            env.agent.SetContinuousAction(stop);
            Assert.Equal((0f, 0f), StepOnce(env));
        }
    }

    [Fact]
    public void HeldKeysOverrideTheTrainerOnlyWithPlayerInput()
    {
        // With player input on, held keys replace both parts of the trainer's action. An axis that
        // is not held reads as 0.
        PathfindingEnvController env = NewEnvironment(playerInput: true);
        env.Step(new[] { 1f, 0f });
        AssertNear(-0.05f, StepOnce(env, ConsoleKey.S).moved);
        (float moved, float turned) = StepOnce(env, ConsoleKey.D);
        Assert.Equal(0f, moved); // the vertical axis is not held, so the trainer's forward is overridden too
        AssertNear(3.6f, turned);
        AssertNear(-3.6f, StepOnce(env, ConsoleKey.LeftArrow).turned);
        AssertNear(0.1f, StepOnce(env).moved); // released: the trainer's action again

        PathfindingEnvController noInput = NewEnvironment();
        noInput.Step(new[] { 1f, 0f });
        // Without player input the same key is ignored, and the trainer's forward action still
        // moves the agent 0.1.
        AssertNear(0.1f, StepOnce(noInput, ConsoleKey.S).moved);
    }

    [Fact]
    public void ReachingTheCoinEndsTheEpisodeAndFreezesIt()
    {
        PathfindingEnvController env = NewEnvironment();
        // Two steps each cost -0.005.
        Steps(env, 2);
        AssertNear(-0.01f, env.GetAccumulatedReward());
        Assert.False(env.IsDone());

        // With the coin on the agent, the next step adds its own -0.005 and +10, then ends the
        // episode.
        env.target.position = env.agent.transform.position;
        Steps(env, 1);
        Assert.True(env.IsDone());
        AssertNear(-0.015f + 10f, env.GetAccumulatedReward());

        Vector3 position = env.agent.transform.position;
        // After the episode ends, new actions and further steps neither move the agent nor add
        // reward. The step count stays at 3.
        env.Step(new[] { 1f, 0f });
        Steps(env, 3);
        AssertNear(-0.015f + 10f, env.GetAccumulatedReward());
        Assert.Equal(position, env.agent.transform.position);
        Assert.Equal(1000 - 3, env.GetCurrentEnvironmentState().RemainingStepsInEpisode);
    }

    [Fact]
    public void EpisodesEndAtMaxStepsOutOfBoundsOrFallen()
    {
        PathfindingEnvController env = NewEnvironment();
        // The episode ends on the 10th step, which adds ten penalties plus -2.
        env.MaxEpisodeSteps = 3; // raised to the minimum of 10
        Steps(env, 9);
        Assert.False(env.IsDone());
        Steps(env, 1);
        Assert.True(env.IsDone());
        AssertNear(10 * -0.005f - 2f, env.GetAccumulatedReward());

        // 25 of half platform plus 2 of allowance; falling is 5 below the centre
        env.ResetEnvironment(1f);
        // Both axes sit at 26.9, inside 27, so the limit is checked per axis. The diagonal
        // distance here is about 38 and still does not end the episode.
        env.agent.transform.position = centre + new Vector3(26.9f, 1f, -26.9f);
        Steps(env, 1);
        Assert.False(env.IsDone());
        // Each offset breaks just one limit. The episode ends with that step's penalty plus -5.
        foreach (Vector3 offset in new[] { new Vector3(27.1f, 1f, 0f), new Vector3(0f, 1f, -27.1f), new Vector3(0f, -5.1f, 0f) })
        {
            env.ResetEnvironment(1f);
            env.agent.transform.position = centre + offset;
            Steps(env, 1);
            Assert.True(env.IsDone());
            AssertNear(-0.005f - 5f, env.GetAccumulatedReward());
        }
    }

    [Fact]
    public void ObservationDescribesAgentCoinAndEpisode()
    {
        PathfindingEnvController env = NewEnvironment();
        // A yaw of 90 degrees faces +X, which gives the quaternion (0, sin 45°, 0, cos 45°) ≈ (0,
        // 0.7071, 0, 0.7071).
        env.agent.ResetAgentState(centre + new Vector3(0f, 1f, 0f), Quaternion.Euler(0f, 90f, 0f));
        env.target.position = centre + new Vector3(3f, 0.5f, 4f);
        // No action has been set since the reset, so the agent stays where it was placed. Three
        // steps leave 1000 - 3 = 997.
        Steps(env, 3);

        EnvironmentStateData state = env.GetCurrentEnvironmentState();
        Assert.Equal(new[] { 60f, 1f, 0f }, state.AgentData.Position);
        Assert.Equal(new[] { 0f, 0.7071f, 0f, 0.7071f }, state.AgentData.Rotation.Select(v => MathF.Round(v, 4)));
        Assert.Equal(new[] { 0f, 0f, 0f }, state.AgentData.Velocity);
        Assert.Equal(new[] { 1f, 0f, 0f }, state.AgentData.ForwardVector.Select(v => MathF.Round(v, 4)));
        Assert.Equal(new[] { 63f, 0.5f, 4f }, state.TargetData.Position);
        // The distance is sqrt(9 + 0.25 + 16) ≈ 5.025. The direction's X and Z parts are divided
        // by this full distance, not by the flat distance of 5.
        float distance = MathF.Sqrt(9f + 0.25f + 16f); // the height counts toward the distance
        AssertNear(distance, state.DistanceToTarget);
        Assert.Equal(new[] { MathF.Round(3f / distance, 4), MathF.Round(4f / distance, 4) }, state.RelativeDirectionToTarget.Select(v => MathF.Round(v, 4)));
        Assert.Equal(997, state.RemainingStepsInEpisode);

        Steps(env, 9);
        // 12 steps have been taken against a limit of 10, giving -2, which is reported as 0.
        env.MaxEpisodeSteps = 10; // below the 12 steps taken: floored at 0
        Assert.Equal(0, env.GetCurrentEnvironmentState().RemainingStepsInEpisode);

        env.target.position = env.agent.transform.position;
        // At zero distance the direction is (0, 0).
        Assert.Equal(new[] { 0f, 0f }, env.GetCurrentEnvironmentState().RelativeDirectionToTarget);
    }

    static float CoinDistanceFromCentre(PathfindingEnvController env)
    {
        Vector3 offset = env.target.position - centre;
        // The flat distance on X and Z; the coin's height is ignored.
        return new Vector2(offset.x, offset.z).magnitude;
    }

    [Fact]
    public void ResetStartsANewEpisodeWithTheCoinAtTheFactorsRadius()
    {
        PathfindingEnvController env = NewEnvironment();
        env.target.position = env.agent.transform.position;
        // A velocity that is not zero, so the test can show that the reset clears it.
        env.agent.GetComponent<Rigidbody>().linearVelocity = new Vector3(1f, 2f, 3f);
        Steps(env, 1);
        Assert.True(env.IsDone());

        env.ResetEnvironment(0.5f);
        Assert.False(env.IsDone());
        Assert.Equal(0f, env.GetAccumulatedReward());
        Assert.Equal(1000, env.GetCurrentEnvironmentState().RemainingStepsInEpisode);
        Assert.Equal(centre + new Vector3(0f, 1f, 0f), env.agent.transform.position);
        Assert.Equal(Vector3.zero, env.agent.GetComponent<Rigidbody>().linearVelocity);
        AssertNear(0.5f, env.target.position.y);
        // The radius is Lerp(1, 24, 0.5) = 12.5, where 24 is half the 50-wide platform less two
        // paddings of 0.5.
        AssertNear(12.5f, CoinDistanceFromCentre(env)); // lerp from 1 to 25 - 0.5 - 0.5
    }

    [Fact]
    public void ResetClampsTheFactorAndKeepsRandomCoinsOffCentreInsideThePadding()
    {
        PathfindingEnvController env = NewEnvironment();
        // A factor of 2 is clamped to 1, giving 24, and -1 is clamped to 0, giving 1.
        env.ResetEnvironment(2f);
        AssertNear(24f, CoinDistanceFromCentre(env));
        env.ResetEnvironment(-1f);
        AssertNear(1f, CoinDistanceFromCentre(env));

        float[] yaws = new float[200];
        for (int i = 0; i < yaws.Length; i++)
        {
            // A null factor places the coin at random. 200 draws must each stay at least 1 from
            // the centre and within ±24 on each axis. More than 100 distinct yaws show that the
            // start heading varies.
            env.ResetEnvironment(null);
            Vector3 offset = env.target.position - centre;
            Assert.True(CoinDistanceFromCentre(env) >= 1f);
            Assert.InRange(offset.x, -24f, 24f);
            Assert.InRange(offset.z, -24f, 24f);
            Quaternion rotation = env.agent.transform.rotation;
            Assert.Equal((0f, 0f), (rotation.x, rotation.z)); // a turn about Y only
            yaws[i] = rotation.y;
        }
        Assert.True(yaws.Distinct().Count() > 100);

        // For a 2 by 2 platform the radius is 1 - 0.5 - 0.5 = 0, so the coin lands on the centre.
        env.platformSize = new Vector2(2f, 2f); // no room beside the padding: the coin goes to the centre
        env.ResetEnvironment(1f);
        AssertNear(0f, CoinDistanceFromCentre(env));
    }
}
