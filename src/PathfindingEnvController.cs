/*
 * Runs a reach-the-target episode on a rectangular platform centered on this object. Each
 * FixedUpdate advances a step counter and adds a per-step penalty. The episode ends with a bonus
 * or a penalty when the agent comes within 1.5 units of the target, runs out of steps, or leaves
 * the bounds. Step passes actions to the AgentController, which moves the agent in its own
 * FixedUpdate, while GetCurrentEnvironmentState, GetAccumulatedReward and IsDone read the results.
 * ResetEnvironment respawns the agent at the center with a random yaw, places the target, and
 * clears the count, reward and done flag.
 */
using UnityEngine;

public class PathfindingEnvController : MonoBehaviour
{
    [Header("References")]
    public AgentController agent;
    public Transform target; // 金币

    [Header("Environment Definition")]
    public Vector2 platformSize = new Vector2(50f, 50f);
    public float agentSpawnY = 1f;
    public float targetSpawnY = 0.5f;
    [Tooltip("期望金币边缘与平台物理边缘的最小间隙")]
    public float spawnPadding = 0.5f;

    public int EnvId { get; set; } // 由MultiEnvManager设置
    [Header("Environment Parameters")]
    public float agentMaxDistanceOffPlatform = 2f;
    private int _maxEpisodeSteps = 1000; // 改为私有字段，通过属性控制
    public int MaxEpisodeSteps // 添加公共属性
    {
        get { return _maxEpisodeSteps; }
        // Any assignment below 10 becomes 10, so an episode always allows at least 10 steps.
        set { _maxEpisodeSteps = Mathf.Max(10, value); } // 设置时确保最小值
    }

    [Header("Reward Settings")]
    public float rewardReachedTarget = 10f;
    public float penaltyOutOfBounds = -5f;
    public float penaltyMaxStepsReached = -2f;
    public float penaltyPerFixedStep = -0.005f;

    // 内部状态，用于在Step之间传递奖励和完成状态
    private float currentAccumulatedReward;
    private bool currentDoneState;
    private int currentStepInEpisode;

    void Awake()
    {
        // EnvId 在 MultiEnvManager 中设置，这里不设置默认值
        if (agent == null) agent = GetComponentInChildren<AgentController>(true);
        if (target == null)
        {
            // Finds only a direct child named "Target"; a deeper descendant is not found.
            Transform targetTransform = transform.Find("Target");
            if (targetTransform != null) target = targetTransform;
        }

        if (agent == null) Debug.LogError($"Env Controller (ID will be {EnvId}): AgentController not found!", this);
        if (target == null) Debug.LogError($"Env Controller (ID will be {EnvId}): Target Transform not assigned or found!", this);
    }

    void Start()
    {
        // MaxEpisodeSteps 的默认值在 MultiEnvManager 中设置，这里可以保留一个备用值
        if (_maxEpisodeSteps <= 0)
        {
            _maxEpisodeSteps = 1000; // 备用值
        }
        // Start resets without a proximity factor, so the first episode uses unconstrained random
        // placement.
        ResetEnvironment(null);
    }

    void FixedUpdate()
    {
        // Once done, the counter and reward stay frozen until ResetEnvironment, so repeated reads
        // return the same terminal reward.
        if (currentDoneState) return; // 如果已经由Step()处理done，则不再响应FixedUpdate
        
        currentStepInEpisode++;
        currentAccumulatedReward += penaltyPerFixedStep; // 基础的时间惩罚

        // 检查是否到达目标
        if (target != null && agent != null && Vector3.Distance(agent.transform.position, target.position) < 1.5f)
        {
            currentAccumulatedReward += rewardReachedTarget;
            currentDoneState = true;
        }
        else if (currentStepInEpisode >= MaxEpisodeSteps)
        {
            currentAccumulatedReward += penaltyMaxStepsReached;
            currentDoneState = true;
        }
        else if (agent != null)
        {
            Vector3 distanceFromCenter = agent.transform.position - this.transform.position;
            // With a 50 x 50 platform and an allowance of 2, the agent is out once |x| or |z| from
            // the center exceeds 25 + 2 = 27.
            bool outOfXBounds = Mathf.Abs(distanceFromCenter.x) > (platformSize.x / 2f) + agentMaxDistanceOffPlatform;
            bool outOfZBounds = Mathf.Abs(distanceFromCenter.z) > (platformSize.y / 2f) + agentMaxDistanceOffPlatform;
            // Measured from this object's height, so dropping more than 5 units below the platform
            // origin ends the episode.
            bool fellOffVertically = agent.transform.position.y < this.transform.position.y - 5f;

            if (outOfXBounds || outOfZBounds || fellOffVertically)
            {
                currentAccumulatedReward += penaltyOutOfBounds;
                currentDoneState = true;
            }
        }
    }

    // 由MultiEnvManager调用，用于编译当前状态
    public EnvironmentStateData GetCurrentEnvironmentState()
    {
        EnvironmentStateData envState = new EnvironmentStateData();

        if (agent != null)
        {
            envState.AgentData = agent.GetAgentObservation();
        }
        else
        {
            envState.AgentData = new AgentObservationData(); // 默认值
        }

        if (target != null)
        {
            envState.TargetData = new TargetObservationData()
            {
                Position = new System.Collections.Generic.List<float>
                {
                    target.position.x, target.position.y, target.position.z
                }
            };
        }
        else
        {
            envState.TargetData = new TargetObservationData(); // 默认值
        }

        // If the agent or target is missing, DistanceToTarget stays 0 and the direction stays at
        // its zero default.
        if (agent != null && target != null)
        {
            Vector3 relativePos = target.position - agent.transform.position;
            envState.DistanceToTarget = relativePos.magnitude;
            // Below 0.001 units the direction is undefined, so zeros are sent instead of
            // normalizing a near-zero vector.
            if (envState.DistanceToTarget > 0.001f)
            {
                Vector3 relativeDir = relativePos.normalized;
                // These are the x and z of the normalized 3D vector, so when heights differ
                // (agentSpawnY 1 and targetSpawnY 0.5 by default) their length can be slightly
                // below 1.
                envState.RelativeDirectionToTarget = new System.Collections.Generic.List<float> { relativeDir.x, relativeDir.z };
            }
            else
            {
                envState.RelativeDirectionToTarget = new System.Collections.Generic.List<float> { 0f, 0f };
            }
        }
        envState.RemainingStepsInEpisode = Mathf.Max(0, MaxEpisodeSteps - currentStepInEpisode);

        return envState;
    }

    // 获取累积奖励，由MultiEnvManager调用
    public float GetAccumulatedReward()
    {
        return currentAccumulatedReward;
    }

    public void ClearAccumulatedReward()
    {
        currentAccumulatedReward = 0f;
    }

    // 获取当前完成状态，由MultiEnvManager调用
    public bool IsDone()
    {
        return currentDoneState;
    }

    // 由MultiEnvManager的指令处理逻辑调用
    public void Step(float[] actionValues)
    {
        // Actions on a finished episode are dropped, and the agent keeps its last inputs until
        // ResetEnvironment clears them.
        if (currentDoneState) return; // 不在已完成的环境上执行动作

        if (agent != null)
        {
            agent.SetContinuousAction(actionValues);
        }
        // FixedUpdate会在下一个物理步更新智能体，然后MultiEnvManager再调用GetCurrentEnvironmentState等
    }

    // 重置环境
    public void ResetEnvironment(float? proximityFactor)
    {
        if (agent == null)
        {
            Debug.LogError($"Env {EnvId}: Agent is null, cannot reset environment properly.");
            // Marking the episode done makes FixedUpdate and Step ignore this environment instead
            // of scoring an absent agent.
            currentDoneState = true; // 标记为完成，避免错误操作
            return;
        }

        // 重置智能体位置和状态
        Vector3 agentStartPos = transform.position + new Vector3(0, agentSpawnY, 0);
        // Only the yaw is random; the agent always spawns at the platform center, raised by
        // agentSpawnY.
        Quaternion agentStartRot = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
        agent.ResetAgentState(agentStartPos, agentStartRot);

        RandomlyPlaceTarget(proximityFactor);

        currentDoneState = false;
        currentStepInEpisode = 0;
        ClearAccumulatedReward();
    }

    private Vector3 GetRandomXZOnPlatformUnpadded(float localYValue)
    {
        // 这个函数用于在平台内生成一个随机点，不考虑任何填充和物体大小
        float halfEffectiveSizeX = platformSize.x / 2f;
        float halfEffectiveSizeZ = platformSize.y / 2f;
        
        float randomXLocal = UnityEngine.Random.Range(-halfEffectiveSizeX, halfEffectiveSizeX);
        float randomZLocal = UnityEngine.Random.Range(-halfEffectiveSizeZ, halfEffectiveSizeZ);
        
        return new Vector3(randomXLocal, localYValue, randomZLocal); // 返回的是相对于平台中心的局部坐标
    }


    private void RandomlyPlaceTarget(float? proximityFactor)
    {
        if (target == null || agent == null) {
            Debug.LogWarning($"Env {EnvId}: Cannot place target, agent or target reference is missing.");
            return;
        }

        // 简化：假设金币是缩放过的基础球体，半径等于缩放因子的一半
        float targetActualRadius = target.localScale.x * 0.5f; // 假设XYZ均匀缩放
        // The radius comes from the x scale alone, treating the target as a unit sphere; e.g.
        // scale 1 gives 0.5, so with spawnPadding 0.5 the target's center stays 1 unit from each
        // edge.
        if (targetActualRadius <= 0) targetActualRadius = 0.1f; // 防止半径为0或负数

        // 填充距离 = 金币自身半径 + 期望的额外间隙
        float effectivePadding = spawnPadding + targetActualRadius;

        // Because the agent spawns at the center, this aims to keep the target at least 1 unit
        // from the agent in XZ.
        float minDistanceFromCenter = 1f; // 金币与平台中心（智能体出生点）的最小距离
        float xPos, zPos;

        if (proximityFactor.HasValue)
        {
            float clampedProximityFactor = Mathf.Clamp01(proximityFactor.Value);

            // 计算填充后的最大生成距离（是从平台中心算起）
            float maxSpawnRadiusFromCenter = Mathf.Min(platformSize.x, platformSize.y)/2f - effectivePadding;  //注意区分padding和agentMaxDistanceOffPlatform
            maxSpawnRadiusFromCenter = Mathf.Max(minDistanceFromCenter, maxSpawnRadiusFromCenter); // 至少为最小距离

            float spawnRadius;
            // This branch is reached only when the padded radius was raised to the minimum, i.e.
            // the smaller side is at most 2 + 2 * padding; factor 0 skips the warning because it
            // gives the same radius.
            if (minDistanceFromCenter >= maxSpawnRadiusFromCenter && clampedProximityFactor > 0) {
                // 平台空间不足时，金币在最小距离处生成
                Debug.LogWarning($"Env {EnvId}: Platform might be too small for varied target distances with current padding/radius. Target will spawn near min distance.");
                spawnRadius = minDistanceFromCenter;
            } else {
                spawnRadius = Mathf.Lerp(minDistanceFromCenter, maxSpawnRadiusFromCenter, clampedProximityFactor);
            }
            
            // The radius never exceeds the smaller half-size minus padding, so the later clamp
            // changes these coordinates only when the radius was raised to the 1-unit minimum.
            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            xPos = Mathf.Cos(angle) * spawnRadius;
            zPos = Mathf.Sin(angle) * spawnRadius;
        }
        else
        {
            // 随机生成时，尽量避开平台中心附近
            Vector3 randomLocalPoint = GetRandomXZOnPlatformUnpadded(0f);
            int attempts = 0;
            // Points inside the 1-unit circle are redrawn up to 20 times; after that the last
            // point is kept even if it is still close.
            while (new Vector2(randomLocalPoint.x, randomLocalPoint.z).magnitude < minDistanceFromCenter && attempts < 20)
            {
                randomLocalPoint = GetRandomXZOnPlatformUnpadded(0f);
                attempts++;
            }
            xPos = randomLocalPoint.x;
            zPos = randomLocalPoint.z;
        }

        // 强制裁剪确保贴边时也不超出平台内部定义的padding区域
        float effectiveMaxCoordX = platformSize.x/2f - effectivePadding;
        float effectiveMaxCoordZ = platformSize.y/2f - effectivePadding;
        
        // 由于padding有可能算过头了导致贴边时无法生成，clamp的范围至少是0
        effectiveMaxCoordX = Mathf.Max(0f, effectiveMaxCoordX);
        effectiveMaxCoordZ = Mathf.Max(0f, effectiveMaxCoordZ);

        xPos = Mathf.Clamp(xPos, -effectiveMaxCoordX, effectiveMaxCoordX);
        zPos = Mathf.Clamp(zPos, -effectiveMaxCoordZ, effectiveMaxCoordZ);

        Vector3 envCenter = this.transform.position;
        // The offsets are added along world axes, so the platform's own rotation does not affect
        // placement.
        target.position = new Vector3(envCenter.x + xPos, envCenter.y + targetSpawnY, envCenter.z + zPos);
    }
}
