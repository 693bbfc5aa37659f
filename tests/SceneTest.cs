using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on the example's scene and talks to GameManager as the host does.</summary>
public abstract class SceneTest
{
    protected static readonly string Character = Path.Combine(AppContext.BaseDirectory, "character");

    protected GameManager manager = Host.BuildScene(false);

    // A host message, then the frame that follows it.
    protected static void Send(string method, string argument = "")
    {
        Host.Send(method, argument);
        Engine.RunFrame();
    }

    protected static void Load(bool isMy)
    {
        Send("LoadMyCharacter", "{\"name\":\"" + Character + "\",\"isMy\":" + (isMy ? "true" : "false") + "}");
    }

    protected static float Weight(FaceLive face, string shape)
    {
        var blendShape = face.blendShapes[shape];
        return face.skinnedMeshRenderers[blendShape.meshIndex].GetBlendShapeWeight(blendShape.blendIndex);
    }
}
