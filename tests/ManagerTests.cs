/*
 * Plays the trainer against a two-environment scene built by Program.BuildScene on a free loopback
 * port. The engine loop runs on a background task, and this test exchanges frames in the manager's
 * format: a 4-byte little-endian length, then MessagePack, encoded with WireTests' options. The
 * test checks batch order by EnvId and that each reward covers one step. It also checks that
 * unknown envIds are skipped, that a null list means no actions, that episodes end at the step
 * limit and that a done environment resets with the given factor.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using UnityEngine;
using Xunit;

// J7: the scene as the start builds it, and this test in the trainer's place on loopback.
public class ManagerTests
{
    static BatchDataToPython Receive(NetworkStream stream)
    {
        byte[] header = new byte[4];
        stream.ReadExactly(header);
        byte[] payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
        stream.ReadExactly(payload);
        // Any read that waits past the stream's 10 s ReadTimeout throws, so a hang fails the test
        // instead of blocking.
        return MessagePackSerializer.Deserialize<BatchDataToPython>(payload, WireTests.generatedOnly);
    }

    static void Send(NetworkStream stream, List<SingleEnvActionFromPython> actions)
    {
        byte[] payload = MessagePackSerializer.Serialize(new BatchActionFromPython { ActionsList = actions }, WireTests.generatedOnly);
        byte[] header = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(header, payload.Length);
        stream.Write(header);
        stream.Write(payload);
    }

    static float DistanceXZ(List<float> a, List<float> b) => new Vector2(a[0] - b[0], a[2] - b[2]).magnitude;

    [Fact]
    public async Task TrainerStepsEnvironmentsAndResetsThoseDone()
    {
        // Port 0 makes the system pick a free port. The probe is stopped so the manager can bind
        // that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        GameObject scene = Program.BuildScene(2, port, false);
        // This must be set before the first step, because the manager's Start copies it into each
        // environment.
        scene.GetComponent<MultiEnvManager>().maxEpisodeSteps = 10;
        // No trainer is pending yet, so the manager's FixedUpdate returns without blocking.
        EngineLoop.RunFixedStep(scene); // Start: listening
        foreach (PathfindingEnvController env in scene.transform.GetComponentsInChildren<PathfindingEnvController>())
        {
            env.ResetEnvironment(1f); // coin 24 away, so no episode ends by chance
        }
        bool stop = false;
        // Once the client connects, each pass blocks in the manager's ReadFrame, so the scene
        // advances one step per exchange.
        Task loop = Task.Run(() =>
        {
            while (!Volatile.Read(ref stop)) EngineLoop.RunFixedStep(scene);
        });

        try
        {
            using TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            NetworkStream stream = client.GetStream();
            stream.ReadTimeout = 10000;

            BatchDataToPython batch = Receive(stream);
            Assert.Equal(new[] { 0, 1 }, batch.EnvDataList.Select(e => e.EnvId));
            Assert.All(batch.EnvDataList, e => Assert.False(e.IsDone));

            // env 0 drives forward, env 1 stands; an unknown envId is skipped
            Send(stream, new List<SingleEnvActionFromPython> { new(0, new[] { 1f, 0f }), new(1, new[] { 0f, 0f }), new(7, new[] { 1f, 1f }) });
            // The actions are applied in the step that read them, so this batch shows one step of
            // movement: 0.1 for env 0 and 0 for env 1. Rewards were cleared after the previous
            // send, so each holds one step's -0.005.
            BatchDataToPython next = Receive(stream);
            for (int i = 0; i < 2; i++)
            {
                float moved = DistanceXZ(batch.EnvDataList[i].Observation.AgentData.Position, next.EnvDataList[i].Observation.AgentData.Position);
                Assert.Equal(i == 0 ? 0.1f : 0f, moved, 3);
                Assert.Equal(-0.005f, next.EnvDataList[i].Reward, 4); // one step's penalty: cleared once sent
            }

            // a null list is no actions; both episodes run out of their 10 steps
            SingleEnvDataToPython done;
            do
            {
                Send(stream, null);
                done = Receive(stream).EnvDataList[0];
            }
            while (!done.IsDone);
            // Because rewards are cleared at each send, only the last step's penalty and the -2
            // arrive together.
            Assert.Equal(-0.005f - 2f, done.Reward, 4);

            // Env 0 is done, so this entry resets it with factor 0.5 and its Action is not used.
            // The reply shows one step already counted and the coin 12.5 away.
            Send(stream, new List<SingleEnvActionFromPython> { new(0, new[] { 1f, 0f }, 0.5f) });
            SingleEnvDataToPython reset = Receive(stream).EnvDataList[0];
            Assert.False(reset.IsDone);
            Assert.Equal(10 - 1, reset.Observation.RemainingStepsInEpisode);
            Assert.Equal(12.5f, DistanceXZ(reset.Observation.AgentData.Position, reset.Observation.TargetData.Position), 3);
        }
        finally
        {
            // The using has already disposed the client by this point. A manager blocked in
            // ReadFrame hits end of stream, drops the trainer, and the loop then sees the flag.
            Volatile.Write(ref stop, true);
        }
        // If the loop does not end within 10 s, WaitAsync throws a TimeoutException.
        await loop.WaitAsync(TimeSpan.FromSeconds(10)); // the trainer gone, the scene runs on without it
    }
}
