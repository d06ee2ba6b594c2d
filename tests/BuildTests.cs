using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class BuildTests : SceneTest
{
    [Fact]
    public void ProjectMatrixOfTheDefaultIntrinsics()
    {
        GlobalDataBundles.CameraIntrinsics = new float[] { 1200, 0, 640, 0, 1200, 360, 0, 0, 1 };
        Matrix4x4 m = GlobalDataBundles.GetProjectMatrix();
        Assert.Equal(1.875f, m.m00, 4);
        Assert.Equal(3.3333f, m.m11, 3);
        Assert.Equal(-1.0006f, m.m22, 4);
        Assert.Equal(new Vector4(0, 0, -1, 0), m.GetRow(3));
    }

    [Fact]
    public void PoseFileGivesIdentityForShortLinesAndReadsTokensTwoToThirteen()
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, new[]
        {
            "short line",
            "0 1 1.5 2 3 4 5 6 7 8 9 10 11 12",
        });
        // The file's dot decimals read the same on a device whose locale writes a comma.
        var culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        var poses = GlobalDataBundles.ReadPoseInFile(path);
        Thread.CurrentThread.CurrentCulture = culture;
        Assert.Equal(2, poses.Count);
        Assert.Equal(Matrix4x4.identity, poses[0]);
        Assert.Equal(new Vector4(1.5f, 2, 3, 10), poses[1].GetRow(0));
        Assert.Equal(new Vector4(4, 5, 6, 11), poses[1].GetRow(1));
        Assert.Equal(new Vector4(7, 8, 9, 12), poses[1].GetRow(2));
        Assert.Equal(new Vector4(0, 0, 0, 1), poses[1].GetRow(3));
    }

    [Fact]
    public void TimestampsOfTenAndThirteenDigitsConvertAndOthersGiveMinValue()
    {
        DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        Assert.Equal(epoch.AddDays(1), TicketController.ConvertToDateTime("0000086400"));
        Assert.Equal(epoch.AddSeconds(1.5), TicketController.ConvertToDateTime("0000000001500"));
        Assert.Equal(DateTime.MinValue, TicketController.ConvertToDateTime("86400"));
    }

    [Fact]
    public void FxMoveWalksTheCurveToItsThirdPoint()
    {
        FxMove fx = Make<FxMove>("fx");
        var end = new Vector3(2, 0, 0);
        fx.SetPos(Vector3.zero, new Vector3(1, 2, 0), end);
        Assert.NotEqual(end, fx.transform.position);
        PlayerLoop.RunFrames(40);
        Assert.Equal(end, fx.transform.position);
    }
}
