/*
 * Animates the peer's avatar from the string GameManager holds for it. Each frame the text is
 * parsed into blend weights and three sets of Euler angles, every known blend shape is eased
 * toward its stored value, and the head and eye bones get the angles as local rotations. The text
 * follows MyFaceLive.GetAnimatorData: "name@value|" entries, then three Vector3 strings.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendFaceLive : FaceLive
{
    private Vector3 faceRotation = Vector3.zero;

    private Vector3 leftEyeRotation = Vector3.zero;

    private Vector3 rightEyeRotation = Vector3.zero;

    private string friendFaceData = string.Empty;

    // Update is called once per frame
    public override void OnUpdate()
    {

        friendFaceData = GameManager.Instance.friendFaceData;

        AnalysisData();


        // Runs even before any data arrives; blendValue then still holds the weight read at Init,
        // so the face keeps its pose.
        foreach (var pair in blendShapes)
        {
            SetBlendShapeValue(pair.Key, pair.Value.blendValue);
        }

        if(headTransform!=null)
        {
            headTransform.localRotation = Quaternion.Euler(faceRotation);
        }
        if(leftEyeTransform!=null)
        {
            leftEyeTransform.localRotation = Quaternion.Euler(leftEyeRotation);
        }
        if (rightEyeTransform != null)
        {
            rightEyeTransform.localRotation = Quaternion.Euler(rightEyeRotation);
        }
    }
    public void AnalysisData()
    {
        if (friendFaceData == string.Empty)
        {
            return;
        }
        Parse(friendFaceData, blendShapes);
    }

    private void Parse(string data, Dictionary<string, BlendShape> friendBlendShapes)
    {
        string[] split = data.Split('|');
        // The piece after the last '|' carries the angles, so the loop stops one short of it.
        for (int i = 0; i < split.Length - 1; i++)
        {
            string[] temp = split[i].Split('@');
            if (!friendBlendShapes.ContainsKey(temp[0]))
            {
                continue;
            }
            BlendShape blend = friendBlendShapes[temp[0]];
            blend.blendValue = float.Parse(temp[1]);
            friendBlendShapes[temp[0]] = blend;
        }
        // Vector3 text looks like "(1.0, 2.0, 3.0)", so splitting "(a)(b)(c)" on ')' yields "(a",
        // "(b", "(c" and an empty tail; the leftover '(' is stripped on the next lines.
        string[] angles = split[split.Length - 1].Split(')');
        string[] f = angles[0].Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        string[] l = angles[1].Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        string[] r = angles[2].Replace("(", string.Empty).Replace(")", string.Empty).Split(',');

        faceRotation = new Vector3(float.Parse(f[0]), float.Parse(f[1]), float.Parse(f[2]));
        leftEyeRotation = new Vector3(float.Parse(l[0]), float.Parse(l[1]), float.Parse(l[2]));
        rightEyeRotation = new Vector3(float.Parse(r[0]), float.Parse(r[1]), float.Parse(r[2]));
    }
}
