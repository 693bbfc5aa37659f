/*
 * xUnit tests drive GameManager the way the host does: a named message with a JSON argument, then
 * a frame, so Start and Update see the change. Single quotes in the test JSON are turned into
 * double quotes before sending. Parallel runs are disabled because the scene list and
 * Application.platform are static and shared by every test. Characters are loaded from the example
 * folder, found relative to the test output directory.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a freshly built scene.
    /// </summary>
    GameManager manager = Host.BuildScene(false);

    static void Send(string method, string json = "")
    {
        Host.Send(method, json.Replace('\'', '"'));
        Engine.RunFrame();
    }

    /// <summary>
    /// The boolean is lower-cased because bool.ToString gives "True" and "False", which are not
    /// JSON literals.
    /// </summary>
    static void Load(bool isMy, string name = "character") =>
        Send("LoadMyCharacter", $"{{'name':'{AppContext.BaseDirectory}../../../../example/{name}','isMy':{isMy.ToString().ToLower()}}}");

    // 108 landmarks, the lower lip down by mouthOpen, a brow by brow; yaw, pitch, roll.
    static void SendFace(int mouthOpen, int yaw, int brow = 0) => Send("SendMyCharacterDate", "{'isMy':true,'data':'"
        + string.Concat(Enumerable.Range(0, 108).Select(i => $"{-3 * i}@{2 * i + (i == 93 || i == 102 ? mouthOpen : i == 33 ? brow : 0)}|")) + yaw + "|0|0|'}");

    [Fact]
    public void LoadMyCharacterReplacesThatViewsCharacter()
    {
        Load(false);
        Load(false);
        var face = manager.myFriend.GetComponentInChildren<FriendFaceLive>();
        // The friend view must hold exactly two children after two loads, so the second load
        // replaces the first rather than adding to it.
        Assert.Equal((2, 9, "(0.0, 180.0, 0.0)"), (manager.myFriend.transform.childCount, face.rightEyeTransform.gameObject.layer, face.transform.localEulerAngles.ToString()));
        var errors = new StringWriter();
        // Standard error is captured so the test can check that a missing bundle is reported by
        // name.
        Console.SetError(errors);
        Load(true);
        Load(true, "missing");
        Assert.Contains("missing", errors.ToString());
        Assert.Equal(1, manager.myRole.transform.childCount);
    }

    [Fact]
    public void ViewsAreLaidOutAndSwapped()
    {
        Send("SetMyWindowPosition", "{'x':0.5,'y':0.25}");
        Send("SetMyWindowSize", "{'x':0.3,'y':0.4}");
        Send("SetMyWindowBackColor", "{'r':1,'isMy':true}");
        Send("SetCameraPosition", "{'z':-3}");
        Send("SetMyWindowFront", "{}");
        Send("SwapWindow");
        var (mine, friends) = (manager.myRole.GetComponentInChildren<Camera>(), manager.myFriend.GetComponentInChildren<Camera>());
        Assert.Equal((new Rect(0.5f, 0.25f, 0.3f, 0.4f), 0f, new Color(1, 0, 0)), (mine.rect, mine.depth, mine.backgroundColor));
        Assert.Equal((new Rect(0, 0, 1, 1), -1f, new Vector3(0, 0, -3)), (friends.rect, friends.depth, friends.transform.localPosition));
    }

    [Fact]
    public void MyFaceDrivesMyCharacterAndThroughTheHostMyFriends()
    {
        // The same flow runs for each platform, so face data reaches the host both through the
        // activity field and through the native call. The expected head yaw matches 180 minus 1.5
        // times the sent yaw. For example, 10 gives 165 and 20 gives 150.
        foreach (var (android, yaw, head) in new[] { (true, 10, "(0.0, 165.0, 0.0)"), (false, 20, "(0.0, 150.0, 0.0)") })
        {
            manager = Host.BuildScene(android);
            Load(true);
            Load(false);
            var (mine, friend) = (manager.myRole.GetComponentInChildren<MyFaceLive>(), manager.myFriend.GetComponentInChildren<FriendFaceLive>());
            Send("CloseMouthCheck");
            Send("OpenMouthCheck");
            // Mouth checks sent before any face data must not complete the check.
            Assert.False(mine.IsCheckDone());
            // The closed sample uses a mouth offset of 0 and the open sample uses 20. Together
            // they finish the check, and the open sample leads to a JawOpen weight of 30.
            SendFace(0, 0);
            Send("CloseMouthCheck");
            SendFace(20, yaw);
            Send("OpenMouthCheck");
            // An unknown shape name must be ignored without throwing.
            mine.SetBlendShapeValue("NoSuchShape", 100);
            Assert.Equal((true, 8, 30f), (mine.IsCheckDone(), mine.headTransform.gameObject.layer, MathF.Round(Host.Weight(mine, "JawOpen"), 3)));
            // The brow offset swings from -20 to 20. BrowsU_L is checked later to round to 0.
            SendFace(20, yaw, -20);
            SendFace(20, yaw, 20);
            // Extra frames let the head rotation settle before it is compared.
            for (var frame = 0; frame < 10; frame++)
                Engine.RunFrame();
            Assert.Equal(head, mine.headTransform.localEulerAngles.ToString());
            Send("GetFaceAnimatorData");
            // The data handed to the host is fed back as the friend's data, with an unknown shape
            // in front that must be skipped.
            Send("SendMyCharacterDate", $"{{'data':'NoSuchShape@1|{Host.FaceDataHandedToHost()}'}}");
            for (var frame = 0; frame < 20; frame++)
                Engine.RunFrame();
            Assert.Equal(head, friend.headTransform.localEulerAngles.ToString());
            Assert.All(new FaceLive[] { mine, friend }, face => Assert.InRange(Host.Weight(face, "shetou_JawOpen"), 97f, 100f));
            // MouthLeft must stay exactly 0.
            Assert.Equal((0f, 0f), (Host.Weight(mine, "MouthLeft"), MathF.Round(Host.Weight(mine, "BrowsU_L"))));
        }
    }

    [Fact]
    public void GetDataPathIsTheFileUrlOfThePersistentDataFolder() =>
        Assert.Equal("file:///" + Application.persistentDataPath, manager.GetDataPath());
}
