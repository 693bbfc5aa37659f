// The host's part, standing in for the phone app.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public static class Host
{
    public static AndroidJavaObject activity = new("com.unity3d.player.UnityPlayerActivity");

    [DllImport("__Internal")]
    static extern IntPtr GetLastFriendFaceData();

    /// <summary>
    /// Clears the scene, picks the platform and registers the activity object as UnityPlayer's
    /// static currentActivity, so code that reads that static gets this same instance. It then
    /// builds GameManager with two view objects, each holding a child Camera. One frame runs so
    /// that every behaviour gets its Start before any message arrives.
    /// </summary>
    public static GameManager BuildScene(bool android)
    {
        Engine.Reset();
        Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer;
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").SetStatic("currentActivity", activity);
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        (manager.myRole, manager.myFriend) = (new GameObject("myRole"), new GameObject("myFriend"));
        foreach (var view in new[] { manager.myRole, manager.myFriend })
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(view.transform);
        Engine.RunFrame();
        return manager;
    }

    public static void Send(string method, string argument) => GameObject.Find("WelvoniaMananger").SendMessage(method, argument);

    /// <summary>
    /// On Android the face data is read back from the activity's friendFaceData field. On other
    /// platforms it comes from the native GetLastFriendFaceData pointer, decoded as a UTF-8 string.
    /// </summary>
    public static string FaceDataHandedToHost() => Application.platform == RuntimePlatform.Android
        ? activity.Get<string>("friendFaceData") : Marshal.PtrToStringUTF8(GetLastFriendFaceData());

    /// <summary>
    /// The shape's entry in blendShapes gives two numbers: which renderer holds the shape
    /// (meshIndex) and the shape's slot in that renderer (blendIndex).
    /// </summary>
    public static float Weight(FaceLive face, string shape) =>
        face.skinnedMeshRenderers[face.blendShapes[shape].meshIndex].GetBlendShapeWeight(face.blendShapes[shape].blendIndex);

    public static void Main(string[] args)
    {
        var manager = BuildScene(args.FirstOrDefault() == "android");
        // Each stdin line is split into a method name and an argument. The first space-separated
        // word is the method, and the trimmed rest is the argument. For example, "SetMyWindowSize
        // {...}" calls SetMyWindowSize with "{...}". A frame runs after every line, blank ones
        // included, until end of input.
        for (string line; (line = Console.ReadLine()?.Trim()) != null; Engine.RunFrame())
            if (line != "")
                Send(line.Split(' ')[0], line[line.Split(' ')[0].Length..].Trim());
        // For each view, prints its camera's rect and depth. Where the view holds a FaceLive, it
        // also prints the head angles and every blend shape whose weight is not zero, as
        // name@weight.
        foreach (var view in new[] { manager.myRole, manager.myFriend })
        {
            var (c, face) = (view.GetComponentInChildren<Camera>(), view.GetComponentInChildren<FaceLive>());
            var r = c.rect;
            Console.WriteLine($"{view.name}: {r.x} {r.y} {r.width} {r.height} depth {c.depth}");
            if (face)
                Console.WriteLine($"  head {face.headTransform.localEulerAngles} {string.Join(" ", face.blendShapes.Keys.Where(k => Weight(face, k) != 0).Select(k => k + "@" + Weight(face, k)))}");
        }
        Console.WriteLine("handed to the host: " + FaceDataHandedToHost());
    }
}
