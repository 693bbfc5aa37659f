/*
 * Turns tracked 2D face landmarks into blend-shape weights and a head rotation for the user's own
 * avatar. Every frame the string from GameManager is parsed into 108 points plus yaw, pitch and
 * roll. Nothing is animated until CloseMouthCheck (neutral face) and OpenMouthCheck (mouth wide
 * open) have both stored their baselines. After that, each frame pushes points and angles into
 * five-frame windows, smooths them and removes roll, divides landmark distances by face height or
 * mouth width, and compares each ratio with its neutral baseline to choose and scale a shape
 * weight. GetAnimatorData serializes the resulting weights and bone angles for the peer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MyFaceLive : FaceLive
{
    /// <summary>
    /// Set by CloseMouthCheck; together with isOpenMouthCheck it opens the IsCheckDone gate.
    /// </summary>
    public bool isCloseMouthCheck = false;

    public bool isOpenMouthCheck = false;

    public bool isCheckDone = false;

    /// <summary>
    /// The proportion_1_ values are neutral-face baselines stored by CloseMouthCheck; each is a
    /// landmark distance divided by face height or mouth width.
    /// </summary>
    float proportion_1_closeMouth;

    float proportion_1_leftMouth_V;

    float proportion_1_leftMouth_H;

    float proportion_1_rightMouth_V;

    float proportion_1_rightMouth_H;

    float proportion_1_mouthLenght;

    float proportion_1_leftBrows_V;

    float proportion_1_rightBrows_V;

    float proportion_1_leftCenterBrows_V;

    float proportion_1_rightCenterBrows_V;

    float proportion_1_centerBrows_V;

    float proportion_1_openLeftEye;

    float proportion_1_openRightEye;

    /// <summary>
    /// Mouth-open ratio captured by OpenMouthCheck; it is the value that maps to JawOpen 100.
    /// </summary>
    float proportion_2_openMouth;

    private string myFaceData = string.Empty;

    //当前获取的坐标
    private List<Vector2> curMarkData = new List<Vector2>();

    //平均以后的坐标
    private List<Vector2> markData = new List<Vector2>();

    //spin,pitch,roll
    private Vector3 curFaceRotation = Vector3.zero;

    //平均后的ratation
    private Vector3 faceRotation = Vector3.zero;

    //相当于筛子的格子数量
    private int windowSize = 5;
    //筛子
    private List<List<Vector2>> markDatas = new List<List<Vector2>>(); //列表的列表：数组数组 当前点坐标+ 三个角度
    /// <summary>
    /// Rolling window of recent rotations, kept in step with markDatas and smoothed the same way.
    /// </summary>
    private List<Vector3> faceRotations = new List<Vector3>();
    //平均值的数组
    private List<Vector2> temporaryMarkDatas = new List<Vector2>();

    private Vector3 temporaryFaceRotation = Vector3.zero;

    //眼睛幅度倍数
    private float eyeCloseScale = 2;

    //嘴巴幅度倍数
    private float mouthLeftRightScale = 4;

    public override void OnUpdate()
    {
        // Parsing runs before the calibration gate, so curMarkData and curFaceRotation are already
        // fresh when smoothing starts.
        myFaceData = GameManager.Instance.myFaceData;

        AnalysisData();

        if (IsCheckDone())
        {
            GetMean();

            // Normalizers: mouth width from points 52 and 61, face height from points 43 and 49.
            // Dividing by them keeps the ratios stable as the face moves nearer or farther.
            float proportion_2_mouthLenght= markData[61].x - markData[52].x;
            float proportion_2_faceVLenght = markData[43].y - markData[49].y;

            float openMouth = (((markData[87].y + markData[98].y) / 2) - ((markData[102].y + markData[93].y) / 2))
                                    / proportion_2_faceVLenght;

            // Linear map from neutral to open: with a closed ratio of 0.10, an open ratio of 0.40
            // and a current ratio of 0.25, JawOpen is (0.15 / 0.30) * 100 = 50.
            float JawOpen = (openMouth - proportion_1_closeMouth)
                                / (proportion_2_openMouth - proportion_1_closeMouth) * 100;
            // 底部嘴巴张开
            SetBlendShapeValue("JawOpen", JawOpen);
            // The same weight goes to further shape names; SetBlendShapeValue ignores any name
            // that is absent from the table.
            SetBlendShapeValue("yayin_Down_JawOpen", JawOpen);
            SetBlendShapeValue("ya_Down_JawOpen", JawOpen);
            SetBlendShapeValue("shetou_JawOpen", JawOpen);


            //下方中点到左边的“人中坐标”之间的坐标点与此两点垂线距离的幅度
            var proportion_2_leftMouth_V = ((markData[49].y - markData[84].y) / proportion_2_faceVLenght);
            //有微笑程度
            if (proportion_2_leftMouth_V / proportion_1_leftMouth_V >= 1)
            {
                //拉嘴角
                float LipsStretch_L = (((proportion_2_leftMouth_V / proportion_1_leftMouth_V) - 1) * 100) * mouthLeftRightScale;

                // A ratio at or above neutral feeds LipsStretch_L and a ratio below it feeds
                // MouthSmile_L, each as percent deviation times mouthLeftRightScale. A ratio of
                // 1.05 gives 5 * 4 = 20, and a ratio of 0.90 gives 10 * 4 = 40. Only one shape of
                // the pair is set in a frame; the other keeps its weight.
                SetBlendShapeValue("LipsStretch_L", LipsStretch_L);
            }
            else
            {
                float MouthSmile_L = ((1 - (proportion_2_leftMouth_V / proportion_1_leftMouth_V)) * 100) * mouthLeftRightScale;
                // 微笑
                SetBlendShapeValue("MouthSmile_L", MouthSmile_L);
            }

            //下方中点到左边的“人中坐标”之间的坐标点与此两点垂线距离的幅度
            var proportion_2_leftMouth_H = ((markData[49].x - markData[84].x) / proportion_2_mouthLenght);
            // Same split for the horizontal offset: MouthDimple_L above neutral, MouthLeft below.
            if (proportion_2_leftMouth_H / proportion_1_leftMouth_H >= 1)
            {
                //嘴左小动作
                float MouthDimple_L = (((proportion_2_leftMouth_H / proportion_1_leftMouth_H) - 1) * 100) * mouthLeftRightScale;

                SetBlendShapeValue("MouthDimple_L", MouthDimple_L);
            }
            else
            {
                //左大
                float MouthLeft = ((1 - (proportion_2_leftMouth_H / proportion_1_leftMouth_H)) * 100) * mouthLeftRightScale;

                SetBlendShapeValue("MouthLeft", MouthLeft);
            }

            // The right corner follows the left, with point 90 in place of 84 and the horizontal
            // difference taken the other way round (90 minus 49).
            var proportion_2_rightMouth_V = ((markData[49].y - markData[90].y) / proportion_2_faceVLenght);

            if (proportion_2_rightMouth_V / proportion_1_rightMouth_V >= 1)
            {
                //右嘟嘴大
                float LipsStretch_R = (((proportion_2_rightMouth_V / proportion_1_rightMouth_V) - 1) * 100) * mouthLeftRightScale;

                SetBlendShapeValue("LipsStretch_R", LipsStretch_R);
            }
            else
            {
                //右微笑大
                float MouthSmile_R = ((1 - (proportion_2_rightMouth_V / proportion_1_rightMouth_V)) * 100) * mouthLeftRightScale;

                SetBlendShapeValue("MouthSmile_R", MouthSmile_R);
            }

            var proportion_2_rightMouth_H = ((markData[90].x - markData[49].x) / proportion_2_mouthLenght); //下方中点到左边的“人中坐标”之间的坐标点与此两点垂线距离的幅度
            if (proportion_2_rightMouth_H / proportion_1_rightMouth_H >= 1)
            {
                //右嘴小动作
                float MouthDimple_R = (((proportion_2_rightMouth_H / proportion_1_rightMouth_H) - 1) * 100) * mouthLeftRightScale;

                SetBlendShapeValue("MouthDimple_R", MouthDimple_R);
            }
            else
            {

                float MouthRight = ((1 - (proportion_2_rightMouth_H / proportion_1_rightMouth_H)) * 100) * mouthLeftRightScale;

                //右大
                SetBlendShapeValue("MouthRight", MouthRight);
            }

            //歪嘴
            float aHorizontal = (markData[44].x - markData[93].x);

            // Mouth tilt comes from the horizontal offset of point 44 against point 93, scaled by
            // the height between points 43 and 46: an offset of 3 over a height of 60 gives 3 / 60
            // * 500 = 25. These calls set MouthRight or MouthLeft a second time this frame, easing
            // again from the weight just written.
            if (aHorizontal > 0)
            {
                float MouthRight = (aHorizontal / (markData[43].y - markData[46].y)) * 500;
                SetBlendShapeValue("MouthRight", MouthRight);
            }
            else
            {
                float MouthLeft = (aHorizontal / (markData[43].y - markData[46].y)) * -500;
                SetBlendShapeValue("MouthLeft", MouthLeft);//左歪口型      
            }

            float proportion_2_openLeftEye = (markData[53].y - markData[56].y) / proportion_2_faceVLenght;//左眼距离与人脸垂线之间的的幅度

            // Closure relative to neutral, doubled by eyeCloseScale: an opening at 0.6 of neutral
            // gives (1 - 0.6) * 2 * 100 = 80. An eye open as wide as neutral gives 0, and a wider
            // one gives a negative target.
            float EyeBlink_L = ((1 - proportion_2_openLeftEye / proportion_1_openLeftEye) * eyeCloseScale) * 100; // 左眼睁开的程度

            SetBlendShapeValue("EyeBlink_L", EyeBlink_L);
            SetBlendShapeValue("jiemao_EyeBlink_L", EyeBlink_L);

            float proportion_2_openRightEye = (markData[60].y - markData[63].y) / proportion_2_faceVLenght; // 右眼睁开的程度

            float EyeBlink_R = ((1 - proportion_2_openRightEye / proportion_1_openRightEye) * eyeCloseScale) * 100;

            SetBlendShapeValue("EyeBlink_R", EyeBlink_R);
            SetBlendShapeValue("jiemao_EyeBlink_R", EyeBlink_R);

            float proportion_2_leftBrows_V = (markData[33].y - markData[52].y) / proportion_2_faceVLenght; // 左眉毛和下点坐标
            // Raised brow: a ratio of 1.04 gives 0.04 * 500 = 20; at or under neutral the weight
            // eases toward 0.
            if ((proportion_2_leftBrows_V / proportion_1_leftBrows_V) >= 1)
            {
                float BrowsU_L = ((proportion_2_leftBrows_V / proportion_1_leftBrows_V) - 1) * 500;

                SetBlendShapeValue("BrowsU_L", BrowsU_L);
                SetBlendShapeValue("meimao_BrowsU_L", BrowsU_L);
            }
            else
            {
                SetBlendShapeValue("BrowsU_L", 0);
                SetBlendShapeValue("meimao_BrowsU_L", 0);
            }


            float proportion_2_rightBrows_V = (markData[42].y - markData[61].y) / proportion_2_faceVLenght; // 右眉毛和头骨高度差
            if ((proportion_2_rightBrows_V / proportion_1_rightBrows_V) >= 1)
            {
                float BrowsU_R = ((proportion_2_rightBrows_V / proportion_1_rightBrows_V) - 1) * 500;

                SetBlendShapeValue("BrowsU_R", BrowsU_R);
                SetBlendShapeValue("meimao_BrowsU_R", BrowsU_R);
            }
            else
            {
                SetBlendShapeValue("BrowsU_R", 0);
                SetBlendShapeValue("meimao_BrowsU_R", 0);
            }


            float proportion_2_leftCenterBrows_V = (markData[37].y - markData[43].y) / proportion_2_faceVLenght;
            // Lowered inner brow, only when the ratio is at or below neutral: a ratio of 0.9 gives
            // 0.1 * 500 = 50. There is no else branch, so above neutral the weight is left where
            // it was.
            if ((proportion_2_leftCenterBrows_V / proportion_1_leftCenterBrows_V) <= 1)
            {
                float BrowsD_L = (1 - proportion_2_leftCenterBrows_V / proportion_1_leftCenterBrows_V) * 500;

                SetBlendShapeValue("BrowsD_L", BrowsD_L);
                SetBlendShapeValue("meimao_BrowsD_L", BrowsD_L);
            }


            float proportion_2_rightCenterBrows_V = (markData[38].y - markData[43].y) / proportion_2_faceVLenght;
            if ((proportion_2_rightCenterBrows_V / proportion_1_rightCenterBrows_V) <= 1.0f)
            {
                float BrowsD_R = (1 - (proportion_2_rightCenterBrows_V / proportion_1_rightCenterBrows_V)) * 500;

                SetBlendShapeValue("BrowsD_R", BrowsD_R);
                SetBlendShapeValue("meimao_BrowsD_R", BrowsD_R);
            }


            // Midpoint of points 37 and 38, measured against point 49 and handled like the outer
            // brows.
            float proportion_2_centerBrows_V = ((markData[38].y + markData[37].y) / 2 - markData[49].y) / proportion_2_faceVLenght;
            if ((proportion_2_centerBrows_V / proportion_1_centerBrows_V) >= 1)
            {
                float BrowsU_C = ((proportion_2_centerBrows_V / proportion_1_centerBrows_V) - 1) * 500;

                SetBlendShapeValue("BrowsU_C", BrowsU_C);
                SetBlendShapeValue("meimao_BrowsU_C", BrowsU_C);
            }
            else
            {
                SetBlendShapeValue("BrowsU_C", 0);
                SetBlendShapeValue("meimao_BrowsU_C", 0);
            }

            float proportion_2_mouthLenghta = (markData[90].x - markData[84].x) / proportion_2_mouthLenght;
            // A mouth narrower than neutral drives LipsFunnel: a ratio of 0.95 gives 0.05 * 500 =
            // 25.
            if (proportion_2_mouthLenghta / proportion_1_mouthLenght <= 1)
            {
                float LipsFunnel = (1 - (proportion_2_mouthLenghta / proportion_1_mouthLenght)) * 500;

                SetBlendShapeValue("LipsFunnel", LipsFunnel);
            }

            if (headTransform != null)
            {
                // Sets world rotation rather than local, mirrored and amplified by -1.5: a
                // smoothed yaw of 10 becomes -15 degrees.
                headTransform.rotation = Quaternion.Euler(faceRotation * -1.5f);
            }
        }
    }

    /// <summary>
    /// 解析人脸数据
    /// </summary>
    public void AnalysisData()
    {
        // With no data, the previous frame's points stay in curMarkData.
        if (myFaceData == string.Empty)
        {
            return;
        }
        Parse(myFaceData, curMarkData);
    }

    private void Parse(string data, List<Vector2> list)
    {
        list.Clear();
        string[] split = data.Split('|');
        // Pieces 0 to 107 are "x@y" points, and pieces 108 to 110 are yaw, pitch and roll, stored
        // into y, x and z. The piece after the final '|' is never read.
        for (int i = 0; i < split.Length - 1; i++)
        {
            if (i < 108)//前108是动作数据
            {
                string[] temp = split[i].Split('@');
                list.Add(new Vector2(float.Parse(temp[0]), float.Parse(temp[1])));
            }
            else if (i == 108)//yaw
            {
                curFaceRotation.y = float.Parse(split[i]);
            }
            else if (i == 109)//pitch
            {
                curFaceRotation.x = float.Parse(split[i]);
            }
            else if (i == 110)//roll
            {
                curFaceRotation.z = float.Parse(split[i]);
            }
        }
    }

    /// <summary>
    /// 获取AR动画数据序列化
    /// </summary>
    /// <returns></returns>
    public string GetAnimatorData()
    {
        // Builds "name@weight|" for every table entry, then appends three Vector3 strings for the
        // head, left eye and right eye local angles; FriendFaceLive.Parse reads this exact layout.
        // All three bones must have been found.
        string builder = string.Empty;
        foreach (var keyValue in blendShapes)
        {
            float val = skinnedMeshRenderers[keyValue.Value.meshIndex].GetBlendShapeWeight(keyValue.Value.blendIndex);
            builder += keyValue.Key + "@" + val.ToString() + "|";
        }
        //头部动作
        builder += headTransform.localEulerAngles.ToString();
        builder += leftEyeTransform.localEulerAngles.ToString();
        builder += rightEyeTransform.localEulerAngles.ToString();
        return builder;
    }

    private void GetMean()
    {
        // The list is copied so that the next Parse, which clears curMarkData, leaves the stored
        // frame intact. Once five frames are held, the oldest is dropped.
        if (markDatas.Count < windowSize)
        {
            markDatas.Add(new List<Vector2>(curMarkData));
        }
        else
        {
            markDatas.RemoveAt(0);
            markDatas.Add(new List<Vector2>(curMarkData));
        }

        if (faceRotations.Count < windowSize)
        {
            faceRotations.Add(curFaceRotation);
        }
        else
        {
            faceRotations.RemoveAt(0);
            faceRotations.Add(curFaceRotation);
        }

        // Order matters: AverageRotation writes the smoothed angles into the window's last slot,
        // straighten reads that roll to rotate the newest points, and only then are the points
        // averaged.
        faceRotation = AverageRotation();
        straighten();
        markData = AverageMarkData();
    }

    private List<Vector2> AverageMarkData()
    {
        //测定的个数
        var last = markDatas.Count - 1;
        // With a single stored frame, that frame is returned unchanged.
        if (last < 1)
        {
            return markDatas[last];
        }
        var previous = markDatas[last - 1];
        var current = markDatas.Last();
        for (var i = 0; i < current.Count; ++i)
        {
            float distance = Math.Abs(current[i].x - previous[i].x) + Math.Abs(current[i].y - previous[i].y);
            // Manhattan distance against the previous frame's already smoothed point; under 5 the
            // point snaps to that point, damping jitter.
            if (distance < 5)
            {
                current[i] = previous[i];
                continue;
            }
            /* 例如 windowSize=5
             *  0. 1前点的%比 
                1. 2前点的%比 
                2. 3前点的%比 
                3. 4前点的%比 
                4. 当前点的%比
             */
            float[] scales;

            //每个点的百分比（取决于测点个数和每个点的百分比）当前数组=当前数据*当前比例 
            if (distance < 13)
            {
                // Between 5 and 13, older frames get most of the weight; from 13 up, the newest
                // frame counts most. With a full window each set adds to 1 (0.25 * 3 + 0.15 +
                // 0.1).
                scales = new float[] { 0.25f, 0.25f, 0.25f, 0.15f, 0.1f };
            }
            else
            {
                scales = new float[] { 0.15f, 0.2f, 0.2f, 0.2f, 0.25f };
            }
            current[i] *= scales[scales.Length - 1];

            // scales[j] weights the frame at window position j, so index 0 always belongs to the
            // oldest frame held. The results are written into the window, so the next frame
            // compares against these smoothed points.
            for (var j = last - 1; j >= 0; j--)
            {
                //算出平均值
                current[i] += markDatas[j][i] * scales[j];
            }
        }
        //返回计算后平均值
        return current;
    }

    private Vector3 AverageRotation()
    {
        var last = faceRotations.Count - 1;
        if (last < 1)
        {
            return faceRotations[last];
        }
        var previous = faceRotations[last - 1];
        var current = faceRotations.Last();

        // Yaw change counts double: from (0, 0, 0) to (3, 2, 0) the distance is 3 + 2 * 2 = 7,
        // which selects the middle weights.
        float distance = Math.Abs(current.x - previous.x)
                         + Math.Abs(current.y - previous.y) * 2
                         + Math.Abs(current.z - previous.z);

        if (distance < 5)
        {
            // A small change repeats the previous rotation and stores it back into the window.
            faceRotations[last] = previous;
           return faceRotations[last];
        }
        float[] scales;
        if (distance < 13)
        {
            scales = new float[] { 0.25f, 0.25f, 0.25f, 0.15f, 0.1f };
        }
        else
        {
            scales = new float[] { 0.15f, 0.2f, 0.2f, 0.2f, 0.25f };
        }

        faceRotations[last] *= scales[scales.Length - 1];

        for (var j = last - 1; j >= 0; j--)
        {
            //算出平均值
            faceRotations[last] += faceRotations[j] * scales[j];
        }
        return faceRotations[last];
    }

    /// <summary>
    /// Rotates each of the newest points about the coordinate origin by the roll angle; the Vector2
    /// converts implicitly to Vector3 and back.
    /// </summary>
    private void straighten()
    {
        var current = markDatas.Last();
        float roll = faceRotations.Last().z;
        for (int i = 0; i < current.Count; ++i)
        {
            current[i] = Quaternion.Euler(0, 0, roll) * current[i];
        }
    }


    public bool IsCheckDone()
    {
        if (isCloseMouthCheck && isOpenMouthCheck)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Call with a neutral, closed mouth. It parses the raw, unsmoothed points into markData and
    /// stores every proportion_1_ baseline, using the same landmark formulas that OnUpdate later
    /// compares against.
    /// </summary>
    public void CloseMouthCheck()
    {
        Parse(myFaceData, markData);

        float proportion_2_mouthLenght = markData[61].x - markData[52].x;
        float proportion_2_faceVLenght = markData[43].y - markData[49].y;

        proportion_1_closeMouth = (((markData[87].y + markData[98].y) / 2) -((markData[102].y + markData[93].y) / 2)) / proportion_2_faceVLenght;

        proportion_1_leftMouth_V = ((markData[49].y - markData[84].y) / proportion_2_faceVLenght);
        proportion_1_leftMouth_H = ((markData[49].x - markData[84].x) / proportion_2_mouthLenght);
        proportion_1_rightMouth_V = ((markData[49].y - markData[90].y) / proportion_2_faceVLenght);
        proportion_1_rightMouth_H = ((markData[90].x - markData[49].x) / proportion_2_mouthLenght);

        proportion_1_openLeftEye = (markData[53].y - markData[56].y) / proportion_2_faceVLenght;
        proportion_1_openRightEye = (markData[60].y - markData[63].y) / proportion_2_faceVLenght;
    
        proportion_1_leftBrows_V = (markData[33].y - markData[52].y) / proportion_2_faceVLenght; 
        proportion_1_rightBrows_V= (markData[42].y - markData[61].y) / proportion_2_faceVLenght; 

        proportion_1_leftCenterBrows_V=(markData[37].y - markData[43].y) / proportion_2_faceVLenght; 
        proportion_1_rightCenterBrows_V=(markData[38].y - markData[43].y) / proportion_2_faceVLenght;

        proportion_1_centerBrows_V=(((markData[38].y + markData[37].y) / 2 - markData[49].y) / proportion_2_faceVLenght);

        proportion_1_mouthLenght=(((markData[90].x - markData[84].x) / proportion_2_mouthLenght));
        isCloseMouthCheck = true;
    }

    /// <summary>
    /// Call with the mouth wide open; only the mouth-open ratio is kept, and it becomes the value
    /// that maps to JawOpen 100.
    /// </summary>
    public void OpenMouthCheck()
    {
        Parse(myFaceData, markData);
        float proportion_2_mouthLenght = markData[61].x - markData[52].x;
        float proportion_2_faceVLenght = markData[43].y - markData[49].y;
        proportion_2_openMouth = (((markData[87].y + markData[98].y) / 2) - ((markData[102].y + markData[93].y) / 2))
                                   / proportion_2_faceVLenght;
        isOpenMouthCheck = true;
    }
}
