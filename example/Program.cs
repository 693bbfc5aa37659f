// The host's part, played on .NET: the phone app is not rebuilt. It builds the scene that the game's
// scene would hold, sends the host's messages to GameManager as UnitySendMessage does, and runs frames.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class Host
{
    // The name GameManager.Start gives its object; the host's messages address it.
    public const string ManagerName = "WelvoniaMananger";

    public static AndroidJavaObject activity;

    [DllImport("__Internal")]
    private static extern IntPtr GetLastFriendFaceData();

    /// <summary>A new scene: GameManager with the two views, each a GameObject with a child Camera; then the first frame.</summary>
    public static GameManager BuildScene(bool android)
    {
        Engine.Reset();
        if (android)
        {
            Application.platform = RuntimePlatform.Android;
            activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").SetStatic("currentActivity", activity);
        }
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.myRole = View("myRole");
        manager.myFriend = View("myFriend");
        Engine.RunFrame();
        return manager;
    }

    static GameObject View(string name)
    {
        var view = new GameObject(name);
        new GameObject("Camera").AddComponent<Camera>().transform.SetParent(view.transform);
        return view;
    }

    public static void Send(string method, string argument)
    {
        GameObject.Find(ManagerName).SendMessage(method, argument);
    }

    /// <summary>The last face data GetFaceAnimatorData handed to the host.</summary>
    public static string FaceDataHandedToHost()
    {
        return Application.platform == RuntimePlatform.Android
            ? activity.Get<string>("friendFaceData")
            : Marshal.PtrToStringUTF8(GetLastFriendFaceData());
    }
}

public static class Program
{
    // dotnet run --project example [-- android] < messages: "Method" or "Method argument", one a line.
    public static void Main(string[] args)
    {
        var manager = Host.BuildScene(args.Length > 0 && args[0] == "android");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var message = line.Trim().Split(' ', 2);
            if (message[0].Length > 0)
                Host.Send(message[0], message.Length > 1 ? message[1] : string.Empty);
            Engine.RunFrame();
        }
        Print("my view", manager.myRole);
        Print("friend's view", manager.myFriend);
        Console.WriteLine("face data handed to the host: " + Host.FaceDataHandedToHost());
    }

    static void Print(string title, GameObject view)
    {
        var camera = view.GetComponentInChildren<Camera>();
        var r = camera.rect;
        var c = camera.backgroundColor;
        Console.WriteLine($"{title}: rect ({r.x}, {r.y}, {r.width}, {r.height}) depth {camera.depth} background ({c.r}, {c.g}, {c.b}) camera at {camera.transform.localPosition}");
        var face = view.GetComponentInChildren<FaceLive>();
        if (!face)
        {
            Console.WriteLine("  no character");
            return;
        }
        Console.WriteLine($"  character {face.name} on layer {face.gameObject.layer}");
        foreach (var shape in face.blendShapes)
        {
            var weight = face.skinnedMeshRenderers[shape.Value.meshIndex].GetBlendShapeWeight(shape.Value.blendIndex);
            if (weight != 0)
                Console.WriteLine($"  {shape.Key} {weight:F1}");
        }
        Console.WriteLine($"  head {face.headTransform.localEulerAngles} left eye {face.leftEyeTransform.localEulerAngles} right eye {face.rightEyeTransform.localEulerAngles}");
    }
}
