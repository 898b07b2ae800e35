/*
 * Checks that environment batches serialized with only the generated resolver and built-in
 * formatters come out as string-keyed MessagePack maps in a fixed key order, and that their values
 * survive a round trip. It also checks that plain dictionaries and arrays, as a trainer would send
 * them, read back into action and data batches. The second test sends misspelled keys, nils and
 * extra entries to show that unknown keys are skipped, nil becomes null, and absent fields keep
 * the values the types already hold. Both tests share the generatedOnly options.
 */
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using MessagePack.Resolvers;
using UnityEngine;
using Xunit;

// J6: the batches through the generated resolver alone (no dynamic resolver behind it), and the
// maps a trainer sees.
public class WireTests
{
    /// <summary>
    /// Only the generated resolver and the built-in one are composed, so any type without a
    /// generated formatter cannot fall back to a dynamic one.
    /// </summary>
    internal static readonly MessagePackSerializerOptions generatedOnly = MessagePackSerializerOptions.Standard.WithResolver(
        CompositeResolver.Create(GeneratedMessagePackResolver.Instance, BuiltinResolver.Instance));

    /// <summary>
    /// Deserializing to object turns a map into Dictionary&lt;object, object&gt; and an array into
    /// object[]; this cast throws if the value is not a map.
    /// </summary>
    static Dictionary<object, object> Map(object value) => (Dictionary<object, object>)value;

    // What a trainer's MessagePack library makes of its plain maps and lists.
    static T FromTrainer<T>(object message) => MessagePackSerializer.Deserialize<T>(MessagePackSerializer.Serialize(message), generatedOnly);

    [Fact]
    public void BatchesAreStringKeyedMaps()
    {
        // Builds one environment and runs one fixed step before its current state is read.
        GameObject env = Program.BuildEnvironment(null, Vector3.zero, false);
        EngineLoop.RunFixedStep(env);
        EnvironmentStateData state = env.GetComponent<PathfindingEnvController>().GetCurrentEnvironmentState();
        BatchDataToPython batch = new BatchDataToPython();
        // The values 3, -0.5 and true are checked again after the round trip below.
        batch.EnvDataList.Add(new SingleEnvDataToPython(3, state, -0.5f, true));
        byte[] bytes = MessagePackSerializer.Serialize(batch, generatedOnly);

        // Reading the bytes as an untyped object exposes the raw map, so key names and order can
        // be inspected without the generated types.
        Dictionary<object, object> entry = Map(((object[])Map(MessagePackSerializer.Deserialize<object>(bytes))["envDataList"])[0]);
        // Assert.Equal compares the key sequences in order, so the order of keys on the wire is
        // part of what is checked, not just the key set.
        Assert.Equal(new object[] { "envId", "observation", "reward", "isDone" }, entry.Keys);
        Dictionary<object, object> observation = Map(entry["observation"]);
        Assert.Equal(new object[] { "agentData", "targetData", "relativeDirectionToTarget", "distanceToTarget", "remainingStepsInEpisode" }, observation.Keys);
        Assert.Equal(new object[] { "position", "rotation", "velocity", "forwardVector" }, Map(observation["agentData"]).Keys);
        Assert.Equal(new object[] { "position" }, Map(observation["targetData"]).Keys);

        SingleEnvDataToPython back = MessagePackSerializer.Deserialize<BatchDataToPython>(bytes, generatedOnly).EnvDataList.Single();
        Assert.Equal((3, -0.5f, true), (back.EnvId, back.Reward, back.IsDone));
        Assert.Equal(state.AgentData.Rotation, back.Observation.AgentData.Rotation);
        Assert.Equal(state.AgentData.ForwardVector, back.Observation.AgentData.ForwardVector);
        Assert.Equal(state.TargetData.Position, back.Observation.TargetData.Position);
        Assert.Equal(state.RelativeDirectionToTarget, back.Observation.RelativeDirectionToTarget);
        // The remaining step count is compared with the literal 999, not with a value taken from
        // state.
        Assert.Equal((state.DistanceToTarget, 999), (back.Observation.DistanceToTarget, back.Observation.RemainingStepsInEpisode));

        // A trainer may write whole numbers as integers and floats as doubles.
        BatchActionFromPython actions = FromTrainer<BatchActionFromPython>(new Dictionary<string, object>
        {
            ["actionsList"] = new object[] { new Dictionary<string, object> { ["envId"] = 2, ["action"] = new object[] { 1, -0.5 }, ["nextResetProximityFactor"] = 0.25 } },
        });
        // The integer 1 and the doubles -0.5 and 0.25 sent by the trainer must read as floats, and
        // 2 as the int env id.
        SingleEnvActionFromPython action = actions.ActionsList.Single();
        Assert.Equal((2, 0.25f), (action.EnvId, action.NextResetProximityFactor));
        Assert.Equal(new[] { 1f, -0.5f }, action.Action);
    }

    [Fact]
    public void UnknownKeysAreSkippedAndNilIsReadAsNull()
    {
        // Each unknown key has the length of a known one at its level, so only its bytes differ.
        BatchActionFromPython actions = FromTrainer<BatchActionFromPython>(new Dictionary<string, object>
        {
            ["actionsLisT"] = 1,
            ["actionsList"] = new object[]
            {
                new Dictionary<string, object> { ["envIx"] = 9, ["envId"] = 1, ["actioN"] = 1, ["action"] = null, ["nextResetProximityFactoR"] = 1, ["nextResetProximityFactor"] = null, ["extra"] = new object[] { 1, 2 } },
            },
        });
        // The key "envIx" (9) is skipped, so EnvId comes only from "envId" and is 1.
        SingleEnvActionFromPython action = actions.ActionsList.Single();
        Assert.Equal(1, action.EnvId);
        Assert.Null(action.Action);
        Assert.Null(action.NextResetProximityFactor);
        // A nil list reads as a null ActionsList rather than an empty one.
        Assert.Null(FromTrainer<BatchActionFromPython>(new Dictionary<string, object> { ["actionsList"] = null }).ActionsList);
        // Serializing null writes a single nil, which reads back as a null batch.
        Assert.Null(FromTrainer<BatchActionFromPython>(null));

        SingleEnvDataToPython data = FromTrainer<BatchDataToPython>(new Dictionary<string, object>
        {
            ["envDataLisT"] = 1,
            ["envDataList"] = new object[]
            {
                new Dictionary<string, object>
                {
                    // "rewarD" (1.5) and "isDonE" (false) are unknown keys, so Reward is never set
                    // and IsDone keeps the true from "isDone".
                    ["envIx"] = 9, ["envId"] = 3, ["rewarD"] = 1.5, ["isDone"] = true, ["isDonE"] = false, ["observatioN"] = 1,
                    ["observation"] = new Dictionary<string, object>
                    {
                        ["agentDatA"] = 1, ["targetDatA"] = 1, ["relativeDirectionToTargeT"] = 1, ["distanceToTargeT"] = 1, ["remainingStepsInEpisodE"] = 1,
                        ["agentData"] = new Dictionary<string, object> { ["positioN"] = 1, ["position"] = new object[] { 1, 2, 3 }, ["velocity"] = null, ["forwardVectoR"] = 1, ["extra"] = new object[] { 1, 2 } },
                        ["targetData"] = new Dictionary<string, object> { ["positioN"] = 1, ["position"] = new object[] { 4, 5, 6 } },
                        ["relativeDirectionToTarget"] = null,
                        ["remainingStepsInEpisode"] = 7,
                    },
                },
            },
        }).EnvDataList.Single();
        Assert.Equal((3, 0f, true), (data.EnvId, data.Reward, data.IsDone));
        EnvironmentStateData observation = data.Observation;
        // Only a misspelled distance key was sent, so DistanceToTarget keeps 0, while
        // RemainingStepsInEpisode takes the 7 sent.
        Assert.Equal((0f, 7), (observation.DistanceToTarget, observation.RemainingStepsInEpisode));
        Assert.Null(observation.RelativeDirectionToTarget);
        Assert.Equal(new[] { 1f, 2f, 3f }, observation.AgentData.Position);
        // Velocity was sent as nil and reads as null, unlike the absent fields below.
        Assert.Null(observation.AgentData.Velocity);
        // Rotation and the forward vector were never sent, so these arrays are the values the type
        // holds when a key is missing.
        Assert.Equal(new[] { 0f, 0f, 0f, 1f }, observation.AgentData.Rotation);
        Assert.Equal(new[] { 0f, 0f, 1f }, observation.AgentData.ForwardVector);
        Assert.Equal(new[] { 4f, 5f, 6f }, observation.TargetData.Position);
    }
}
