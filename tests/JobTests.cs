using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The jobs of ../shared/JOBS.md, each started by the host's messages.</summary>
public class JobTests : SceneTest
{
    Camera MyCamera => manager.myRole.GetComponentInChildren<Camera>();

    Camera FriendCamera => manager.myFriend.GetComponentInChildren<Camera>();

    // 108 landmarks of a face seen straight on, the lower lip moved down by mouthOpen; then yaw, pitch, roll.
    static string Landmarks(float mouthOpen, float yaw)
    {
        var text = new StringBuilder();
        for (var i = 0; i < 108; i++)
            text.Append(FormattableString.Invariant($"{100 + 3 * i}@{100 + 2 * i + (i == 93 || i == 102 ? mouthOpen : 0)}|"));
        return text.Append(FormattableString.Invariant($"{yaw}|0|0|")).ToString();
    }

    static string FaceData(string data, bool isMy)
    {
        return "{\"data\":\"" + data + "\",\"isMy\":" + (isMy ? "true" : "false") + "}";
    }

    [Fact]
    public void LoadMyCharacterReplacesTheCharacterOfThatView()
    {
        Load(true);
        Load(false);
        Load(true);
        foreach (var (view, layer, script) in new[] { (manager.myRole, 8, typeof(MyFaceLive)), (manager.myFriend, 9, typeof(FriendFaceLive)) })
        {
            Assert.Equal(2, view.transform.childCount);
            Assert.NotNull(view.GetComponentInChildren<Camera>());
            var face = view.GetComponentInChildren<FaceLive>();
            Assert.IsType(script, face);
            Assert.Same(view.transform, face.transform.parent);
            Assert.Equal("(0.0, 180.0, 0.0)", face.transform.localEulerAngles.ToString());
            Assert.All(face.GetComponentsInChildren<Transform>(), t => Assert.Equal(layer, t.gameObject.layer));
            Assert.NotNull(face.headTransform);
        }

        var errors = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(errors);
        try
        {
            Send("LoadMyCharacter", "{\"name\":\"no/such/character\",\"isMy\":true}");
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Contains("character.unity3d", errors.ToString());
        Assert.Equal(1, manager.myRole.transform.childCount);
        Assert.NotNull(MyCamera);
    }

    [Fact]
    public void SetMyWindowFrontPutsThatViewOnTop()
    {
        Send("SetMyWindowFront", "{\"isMy\":false}");
        Assert.Equal((-1f, 0f), (MyCamera.depth, FriendCamera.depth));
        Send("SetMyWindowFront", "{\"isMy\":true}");
        Assert.Equal((0f, -1f), (MyCamera.depth, FriendCamera.depth));
    }

    [Fact]
    public void SetMyWindowPositionMovesOnlyThatView()
    {
        Send("SetMyWindowPosition", "{\"x\":0.5,\"y\":0.25,\"isMy\":false}");
        Assert.Equal(new Rect(0.5f, 0.25f, 1, 1), FriendCamera.rect);
        Assert.Equal(new Rect(0, 0, 1, 1), MyCamera.rect);
    }

    [Fact]
    public void SetMyWindowSizeKeepsThePosition()
    {
        Send("SetMyWindowPosition", "{\"x\":0.5,\"y\":0.25,\"isMy\":true}");
        Send("SetMyWindowSize", "{\"x\":0.3,\"y\":0.4,\"isMy\":true}");
        Assert.Equal(new Rect(0.5f, 0.25f, 0.3f, 0.4f), MyCamera.rect);
    }

    [Fact]
    public void SetMyWindowBackColorColoursThatView()
    {
        Send("SetMyWindowBackColor", "{\"r\":1,\"g\":0.5,\"b\":0,\"isMy\":true}");
        Assert.Equal(new Color(1, 0.5f, 0), MyCamera.backgroundColor);
        Assert.Equal(default(Color), FriendCamera.backgroundColor);
    }

    [Fact]
    public void SwapWindowExchangesRectsAndDepthsButNotColours()
    {
        Send("SetMyWindowSize", "{\"x\":0.3,\"y\":0.3,\"isMy\":false}");
        Send("SetMyWindowFront", "{\"isMy\":false}");
        Send("SetMyWindowBackColor", "{\"r\":1,\"g\":0,\"b\":0,\"isMy\":true}");
        Send("SwapWindow");
        Assert.Equal(new Rect(0, 0, 0.3f, 0.3f), MyCamera.rect);
        Assert.Equal(0f, MyCamera.depth);
        Assert.Equal(new Rect(0, 0, 1, 1), FriendCamera.rect);
        Assert.Equal(-1f, FriendCamera.depth);
        Assert.Equal(new Color(1, 0, 0), MyCamera.backgroundColor);
    }

    [Fact]
    public void SetCameraPositionMovesThatCamera()
    {
        Send("SetCameraPosition", "{\"x\":0,\"y\":1,\"z\":-3,\"isMy\":false}");
        Assert.Equal(new Vector3(0, 1, -3), FriendCamera.transform.localPosition);
        Assert.Equal(Vector3.zero, MyCamera.transform.localPosition);
    }

    [Fact]
    public void CalibratedFaceDataDrivesMyCharacter()
    {
        Load(true);
        var face = manager.myRole.GetComponentInChildren<MyFaceLive>();
        Send("CloseMouthCheck");
        Send("OpenMouthCheck");
        Assert.False(face.IsCheckDone());

        Send("SendMyCharacterDate", FaceData(Landmarks(0, 0), true));
        Assert.Equal(Landmarks(0, 0), manager.myFaceData);
        Send("CloseMouthCheck");
        Assert.False(face.IsCheckDone());
        Send("SendMyCharacterDate", FaceData(Landmarks(20, 10), true));
        Send("OpenMouthCheck");
        Assert.True(face.IsCheckDone());

        // The open mouth is 100; each frame eases 30% of the way there.
        Assert.Equal(30f, Weight(face, "JawOpen"), 0.01f);
        for (var frame = 0; frame < 10; frame++)
            Engine.RunFrame();
        Assert.InRange(Weight(face, "JawOpen"), 97f, 100f);
        Assert.Equal(0f, Weight(face, "EyeBlink_L"), 0.01f);

        // A yaw of 10 turns the head -15 in the world, under a character turned 180.
        Assert.Equal("(0.0, 345.0, 0.0)", face.headTransform.rotation.eulerAngles.ToString());
        Assert.Equal("(0.0, 165.0, 0.0)", face.headTransform.localEulerAngles.ToString());
    }

    [Fact]
    public void GetFaceAnimatorDataHandsMyAnimationToTheHost()
    {
        foreach (var android in new[] { true, false })
        {
            manager = Host.BuildScene(android);
            Load(true);
            var face = manager.myRole.GetComponentInChildren<MyFaceLive>();
            face.SetBlendShapeValue("JawOpen", 100);
            face.headTransform.localEulerAngles = new Vector3(10, android ? 20 : 40, 0);
            Send("GetFaceAnimatorData");

            var data = Host.FaceDataHandedToHost();
            Assert.StartsWith("JawOpen@" + Weight(face, "JawOpen") + "|MouthSmile_L@0|", data);
            Assert.EndsWith("|(10.0, " + (android ? 20 : 40) + ".0, 0.0)(0.0, 0.0, 0.0)(0.0, 0.0, 0.0)", data);
            Assert.Equal(face.blendShapes.Count + 1, data.Split('|').Length);
        }
    }

    [Fact]
    public void MyAnimationHandedBackDrivesMyFriendsCharacter()
    {
        Load(true);
        Load(false);
        var mine = manager.myRole.GetComponentInChildren<MyFaceLive>();
        var friend = manager.myFriend.GetComponentInChildren<FriendFaceLive>();
        mine.SetBlendShapeValue("JawOpen", 100);
        mine.SetBlendShapeValue("shetou_JawOpen", 50);
        mine.headTransform.localEulerAngles = new Vector3(5, 30, 0);
        mine.rightEyeTransform.localEulerAngles = new Vector3(0, 10, 0);
        Send("GetFaceAnimatorData");

        // A shape the friend's character lacks is skipped.
        var data = "NoSuchShape@80|" + Host.FaceDataHandedToHost();
        Send("SendMyCharacterDate", FaceData(data, false));
        Assert.Equal(data, manager.friendFaceData);
        Assert.Equal(9f, Weight(friend, "JawOpen"), 0.01f);
        for (var frame = 0; frame < 20; frame++)
            Engine.RunFrame();
        Assert.Equal(30f, Weight(friend, "JawOpen"), 0.1f);
        Assert.Equal(15f, Weight(friend, "shetou_JawOpen"), 0.1f);
        Assert.Equal("(5.0, 30.0, 0.0)", friend.headTransform.localEulerAngles.ToString());
        Assert.Equal("(0.0, 0.0, 0.0)", friend.leftEyeTransform.localEulerAngles.ToString());
        Assert.Equal("(0.0, 10.0, 0.0)", friend.rightEyeTransform.localEulerAngles.ToString());
    }

    [Fact]
    public void GetDataPathIsTheFileUrlOfThePersistentDataFolder()
    {
        Assert.Equal("file:///" + Application.persistentDataPath, manager.GetDataPath());
    }
}
