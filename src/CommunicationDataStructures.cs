/*
 * Defines the MessagePack message shapes exchanged each step. An outgoing batch holds, per
 * environment id, an observation, a reward and a done flag. An incoming batch holds, per
 * environment id, an action array and an optional proximity factor for the next reset. Each
 * property is serialized under its string key, so the keys must match the peer's field names
 * exactly. Parameterless constructors fill every list with a correctly sized default, so a fresh
 * object has no null lists.
 */
using System.Collections.Generic;
using MessagePack;

// 单个智能体/目标的状态
[MessagePackObject]
public class AgentObservationData
{
    [Key("position")]
    public List<float> Position { get; set; } // [x, y, z]

    [Key("rotation")]
    public List<float> Rotation { get; set; } // [x, y, z, w] (Quaternion)

    [Key("velocity")]
    public List<float> Velocity { get; set; } // [x, y, z] (Optional)

    [Key("forwardVector")]
    public List<float> ForwardVector { get; set; } // [x, y, z] (智能体的朝向)

    public AgentObservationData()
    {
        Position = new List<float> { 0, 0, 0 };
        // The defaults are the identity quaternion (w = 1) and forward +Z, so an unset agent reads
        // as unrotated rather than as a zero quaternion.
        Rotation = new List<float> { 0, 0, 0, 1 };
        Velocity = new List<float> { 0, 0, 0 };
        ForwardVector = new List<float> { 0, 0, 1 };
    }
}

[MessagePackObject]
public class TargetObservationData
{
    [Key("position")]
    public List<float> Position { get; set; } // [x, y, z]

    public TargetObservationData()
    {
        Position = new List<float> { 0, 0, 0 };
    }
}

// 一个环境的完整状态
[MessagePackObject]
public class EnvironmentStateData
{
    [Key("agentData")]
    public AgentObservationData AgentData { get; set; }

    [Key("targetData")]
    public TargetObservationData TargetData { get; set; }

    // 相对信息
    [Key("relativeDirectionToTarget")]
    public List<float> RelativeDirectionToTarget { get; set; } // [dx_norm, dz_norm] (指向目标的归一化XZ向量)
    
    [Key("distanceToTarget")]
    public float DistanceToTarget { get; set; }

    /// <summary>
    /// The environment fills this as MaxEpisodeSteps minus the steps taken, floored at 0.
    /// </summary>
    [Key("remainingStepsInEpisode")]
    public int RemainingStepsInEpisode { get; set; }

    public EnvironmentStateData()
    {
        AgentData = new AgentObservationData();
        TargetData = new TargetObservationData();
        // Holds two entries, x then z; the y component is not carried.
        RelativeDirectionToTarget = new List<float> { 0, 0 };
        DistanceToTarget = 0f;
        RemainingStepsInEpisode = 0;
    }
}

// 从Unity发往Python的单环境数据包
[MessagePackObject]
public class SingleEnvDataToPython
{
    [Key("envId")]
    public int EnvId { get; set; }

    [Key("observation")]
    public EnvironmentStateData Observation { get; set; }

    [Key("reward")]
    public float Reward { get; set; }

    [Key("isDone")]
    public bool IsDone { get; set; }

    public SingleEnvDataToPython()
    {
        Observation = new EnvironmentStateData();
    }

    /// <summary>
    /// Stores obs by reference exactly as passed, null included, unlike the parameterless
    /// constructor.
    /// </summary>
    public SingleEnvDataToPython(int id, EnvironmentStateData obs, float rwd, bool done) {
        EnvId = id;
        Observation = obs;
        Reward = rwd;
        IsDone = done;
    }
}

// 一批环境的状态 (用于发送)
[MessagePackObject]
public class BatchDataToPython
{
    [Key("envDataList")]
    public List<SingleEnvDataToPython> EnvDataList { get; set; }

    public BatchDataToPython()
    {
        EnvDataList = new List<SingleEnvDataToPython>();
    }
}

// --- 从Python发往Unity的单环境动作包 ---
[MessagePackObject]
public class SingleEnvActionFromPython
{
    [Key("envId")]
    public int EnvId { get; set; }

    [Key("action")]
    public float[] Action { get; set; }

    /// <summary>
    /// Nullable, so a missing or nil value deserializes as null; when null is passed to
    /// ResetEnvironment, the target goes to an unconstrained random spot instead of a
    /// distance-based one.
    /// </summary>
    [Key("nextResetProximityFactor")]
    public float? NextResetProximityFactor { get; set; } // 用于 ResetEnv

    public SingleEnvActionFromPython()
    {
        // An empty array counts as too short for SetContinuousAction, which then stops the agent.
        Action = new float[0];
    }

    // 带可选 proximityFactor 的构造函数
    public SingleEnvActionFromPython(int id, float[] act, float? proxFactor = null) {
        EnvId = id;
        Action = act;
        NextResetProximityFactor = proxFactor;
    }
}

// 一批环境的动作 (用于接收)
[MessagePackObject]
public class BatchActionFromPython
{
    [Key("actionsList")]
    public List<SingleEnvActionFromPython> ActionsList { get; set; }

    public BatchActionFromPython()
    {
        ActionsList = new List<SingleEnvActionFromPython>();
    }
}
