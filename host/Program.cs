// The start: plays the part of Unity, the host that loads the scripts (Unity itself is not
// rebuilt). It builds in code what the scene would hold, runs the engine stand-in's fixed steps at
// real-time pace until Ctrl+C, and once a second of game time prints a line per environment in
// place of the Game view.
//   dotnet run --project host -- --envs 4 --port 5555 [--player-input]
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    // A platform is 50 wide and an agent may stray 2 past its edge, so 60 apart never overlap.
    const float EnvSpacing = 60f;

    public static void Main(string[] args)
    {
        int envCount = 4;
        int port = 5555;
        bool playerInput = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--envs": envCount = int.Parse(args[++i]); break;
                case "--port": port = int.Parse(args[++i]); break;
                case "--player-input": playerInput = true; break;
                default: throw new ArgumentException($"unknown argument {args[i]}; usage: --envs N --port P [--player-input]");
            }
        }

        GameObject scene = BuildScene(envCount, port, playerInput);
        int stepsPerSecond = (int)Math.Round(1f / Time.fixedDeltaTime);
        Stopwatch clock = Stopwatch.StartNew();
        double nextStepAt = 0;
        for (long step = 1; ; step++)
        {
            EngineLoop.RunFixedStep(scene);
            if (step % stepsPerSecond == 0) PrintView(scene);

            // Real-time pace; a step held up (by the trainer) is not made up in a burst.
            nextStepAt += Time.fixedDeltaTime;
            double wait = nextStepAt - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            else nextStepAt = clock.Elapsed.TotalSeconds;
        }
    }

    /// <summary>
    /// The scene: "MultiEnvManager" with the manager, and under it one object per environment.
    /// The scripts find their own parts, as they do in Unity.
    /// </summary>
    public static GameObject BuildScene(int envCount, int port, bool playerInput)
    {
        GameObject root = new GameObject("MultiEnvManager");
        root.AddComponent<MultiEnvManager>().port = port;
        for (int i = 0; i < envCount; i++)
        {
            BuildEnvironment(root.transform, new Vector3(i * EnvSpacing, 0f, 0f), playerInput).name = $"Env {i}";
        }
        return root;
    }

    // Children first: the scripts' Awake looks for them as soon as it is added.
    public static GameObject BuildEnvironment(Transform parent, Vector3 position, bool playerInput)
    {
        GameObject env = new GameObject("Environment");
        env.transform.parent = parent;
        env.transform.position = position;

        GameObject agent = new GameObject("Agent");
        agent.transform.parent = env.transform;
        agent.AddComponent<Rigidbody>();
        agent.AddComponent<AgentController>().allowPlayerInput = playerInput;

        GameObject target = new GameObject("Target");
        target.transform.parent = env.transform;

        env.AddComponent<PathfindingEnvController>();
        return env;
    }

    static void PrintView(GameObject scene)
    {
        foreach (PathfindingEnvController env in scene.transform.GetComponentsInChildren<PathfindingEnvController>())
        {
            Vector3 forward = env.agent.transform.forward;
            double heading = (Math.Atan2(forward.x, forward.z) * 180.0 / Math.PI + 360.0) % 360.0;
            Console.WriteLine($"env {env.EnvId}: agent {env.agent.transform.position} heading {heading:F0} coin {env.target.position}");
        }
    }
}
