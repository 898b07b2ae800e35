/*
 * Couples every environment under this object to one trainer process in lockstep over TCP on
 * 127.0.0.1. Start collects the child environments, numbers them by their order in the hierarchy
 * and opens the listener. From then on, each FixedUpdate accepts a waiting trainer if none is
 * connected. It then sends one frame holding every environment's state, reward and done flag, and
 * blocks until a frame of actions comes back. Done environments are reset by those actions and the
 * rest are stepped. A read or decode failure drops the trainer, and the scene keeps running until
 * another one connects.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MessagePack;
using MessagePack.Resolvers;
using UnityEngine;

public class MultiEnvManager : MonoBehaviour
{
    [Header("Connection Settings")]
    public int port = 5555; // Python训练器连接的端口 (只监听127.0.0.1)

    [Header("Environment Settings")]
    public int maxEpisodeSteps = 1000; // 交给每个环境的MaxEpisodeSteps

    /// <summary>
    /// The index into this array equals EnvId, which lets HandleActions look up an action's
    /// environment directly.
    /// </summary>
    private PathfindingEnvController[] environments;
    private TcpListener listener;
    private NetworkStream trainer; // 当前连接的训练器, 没有则为null

    // 生成的resolver优先, 其余类型交给标准resolver
    private static readonly MessagePackSerializerOptions options = MessagePackSerializerOptions.Standard.WithResolver(
        CompositeResolver.Create(GeneratedMessagePackResolver.Instance, StandardResolver.Instance));

    /// <summary>
    /// This work is in Start rather than Awake because the host adds this script to the root before
    /// the environment children exist. Awake would find none of them.
    /// </summary>
    void Start()
    {
        // 环境是这个物体下的PathfindingEnvController, EnvId就是它们的序号
        environments = GetComponentsInChildren<PathfindingEnvController>();
        for (int i = 0; i < environments.Length; i++)
        {
            environments[i].EnvId = i;
            environments[i].MaxEpisodeSteps = maxEpisodeSteps;
        }

        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Debug.Log($"MultiEnvManager: {environments.Length} environments, waiting for a trainer on 127.0.0.1:{port}");
    }

    /// <summary>
    /// Once a trainer is connected, each physics step sends one batch of states and waits for its
    /// batch of actions. Without a trainer the scene keeps running and a new one may connect.
    /// </summary>
    void FixedUpdate()
    {
        if (trainer == null)
        {
            // Pending does not block, so with no trainer the step returns at once. Once a
            // connection is pending, AcceptTcpClient returns without waiting.
            if (!listener.Pending()) return;
            TcpClient client = listener.AcceptTcpClient();
            // Each step waits for a reply to a small frame. Disabling Nagle's algorithm makes that
            // frame go out immediately instead of being held back.
            client.NoDelay = true;
            trainer = client.GetStream();
            Debug.Log("MultiEnvManager: trainer connected");
        }

        try
        {
            BatchDataToPython batch = new BatchDataToPython();
            foreach (PathfindingEnvController env in environments)
            {
                batch.EnvDataList.Add(new SingleEnvDataToPython(env.EnvId, env.GetCurrentEnvironmentState(), env.GetAccumulatedReward(), env.IsDone()));
            }
            WriteFrame(MessagePackSerializer.Serialize(batch, options));
            // 发送后清空, 下一批只带这之后的奖励
            foreach (PathfindingEnvController env in environments)
            {
                env.ClearAccumulatedReward();
            }

            // ReadFrame blocks this physics step until the trainer answers, so a slow trainer
            // slows the whole scene.
            HandleActions(MessagePackSerializer.Deserialize<BatchActionFromPython>(ReadFrame(), options));
        }
        catch (Exception e) when (e is IOException || e is MessagePackSerializationException)
        {
            Debug.LogWarning($"MultiEnvManager: trainer disconnected ({e.Message}), waiting for the next one");
            trainer.Close();
            trainer = null;
        }
    }

    private void HandleActions(BatchActionFromPython actions)
    {
        // A null batch or null list leaves every environment without a step or reset this time.
        if (actions?.ActionsList == null) return; // 没有动作

        foreach (SingleEnvActionFromPython action in actions.ActionsList)
        {
            // For example, with two environments an envId of 7 is logged and skipped instead of
            // indexing past the array.
            if (action.EnvId < 0 || action.EnvId >= environments.Length)
            {
                Debug.LogWarning($"MultiEnvManager: no environment has envId {action.EnvId}, action skipped.");
                continue;
            }

            PathfindingEnvController env = environments[action.EnvId];
            // For a done environment, only NextResetProximityFactor is read. Its Action is not
            // passed on.
            if (env.IsDone())
            {
                env.ResetEnvironment(action.NextResetProximityFactor); // null: 金币随机放置
            }
            else
            {
                env.Step(action.Action);
            }
        }
    }

    // 每条消息: 4字节小端长度, 然后是MessagePack数据
    private void WriteFrame(byte[] payload)
    {
        byte[] header = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(header, payload.Length);
        trainer.Write(header);
        trainer.Write(payload);
    }

    private byte[] ReadFrame()
    {
        byte[] header = new byte[4];
        // TCP may split a frame, so ReadExactly keeps reading until all 4 bytes have arrived.
        trainer.ReadExactly(header);
        byte[] payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
        trainer.ReadExactly(payload);
        return payload;
    }
}
