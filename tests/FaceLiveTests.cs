using UnityEngine;
using Xunit;

public class FaceLiveTests : SceneTest
{
    [Fact]
    public void AwakeKeysShapesByTheNameAfterTheDotAndFindsTheBones()
    {
        Load(true);
        var face = manager.myRole.GetComponentInChildren<MyFaceLive>();

        // The body mesh has no blend shapes and is left out.
        Assert.Equal(2, face.skinnedMeshRenderers.Count);
        Assert.Equal(27, face.blendShapes.Count);
        Assert.Contains("JawOpen", face.blendShapes.Keys);
        Assert.Contains("shetou_JawOpen", face.blendShapes.Keys);
        Assert.DoesNotContain("face.JawOpen", face.blendShapes.Keys);
        Assert.Equal("head", face.headTransform.name);
        Assert.Equal("eye_L", face.leftEyeTransform.name);
        Assert.Equal("eye_R", face.rightEyeTransform.name);
    }

    [Fact]
    public void SetBlendShapeValueEasesTheRightMeshAndIgnoresUnknownNames()
    {
        Load(true);
        var face = manager.myRole.GetComponentInChildren<MyFaceLive>();
        var renderers = face.GetComponentsInChildren<SkinnedMeshRenderer>(); // body, face, teeth

        face.SetBlendShapeValue("JawOpen", 100);
        Assert.Equal(30f, renderers[1].GetBlendShapeWeight(0), 0.001f);
        face.SetBlendShapeValue("JawOpen", 100);
        Assert.Equal(51f, renderers[1].GetBlendShapeWeight(0), 0.001f);
        face.SetBlendShapeValue("shetou_JawOpen", 100);
        Assert.Equal(30f, renderers[2].GetBlendShapeWeight(2), 0.001f);

        face.SetBlendShapeValue("NoSuchShape", 100);
        Assert.Equal(0f, renderers[2].GetBlendShapeWeight(0));
    }
}
