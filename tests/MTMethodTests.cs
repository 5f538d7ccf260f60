/*
 * Builds an MT_Method_Class unit space from four items of eight samples each. It checks MD values,
 * the per-item diagnosis, the refusals for a constant item or a short input, and that a group
 * stored in MT_BaseData through XmlSerializer gives the same results once its models are rebuilt.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MPS08B_Application;
using Xunit;

public class MTMethodTests
{
    // Four items over eight samples that vary together but not exactly alike.
    static readonly double[][] Samples =
    {
        new double[] { 1.0, 1.2, 0.9, 1.1, 1.05, 0.95, 1.15, 0.85 },
        new double[] { 2.0, 2.5, 1.9, 2.1, 2.2, 1.8, 2.4, 1.7 },
        new double[] { 5.0, 4.8, 5.3, 5.1, 4.9, 5.2, 4.7, 5.0 },
        new double[] { 10, 11, 9.5, 10.2, 10.8, 9.9, 10.4, 9.7 },
    };

    static MT_Method_Class UnitSpace(double[][] samples)
    {
        var mt = new MT_Method_Class();
        // Init takes the item count, 4 here, and SampleDataSet then gives each item its eight
        // samples by index.
        mt.MT_Method_Class_Init(samples.Length);
        for (int i = 0; i < samples.Length; i++) mt.SampleDataSet(i, samples[i]);
        return mt;
    }

    [Fact]
    public void SampleLikeTheUnitSpaceHasSmallMDAndOutlierLargeOne()
    {
        MT_Method_Class mt = UnitSpace(Samples);
        Assert.True(mt.MakeCorrelation());
        mt.MakeDiagnosisItems();

        // The near shot lies inside the sampled range of every item, while the far one puts every
        // item outside it, so its MD must exceed ten times the near one's.
        Assert.True(mt.GetMDValue(out double near, new double[] { 1.05, 2.1, 5.0, 10.2 }));
        Assert.True(mt.GetMDValue(out double far, new double[] { 1.8, 1.0, 6.5, 7.0 }));
        Assert.True(near < 2);
        Assert.True(far > 10 * near);

        // The diagnosis points at the items that moved.
        double[] diagnosis = mt.ItemDiagnosis(new double[] { 1.05, 2.1, 5.0, 14.0 });
        Assert.Equal(4, diagnosis.Length);
        Assert.Equal(3, System.Array.IndexOf(diagnosis, System.Linq.Enumerable.Max(diagnosis)));
    }

    [Fact]
    public void ItemWithoutDeviationCannotMakeCorrelation()
    {
        var samples = (double[][])Samples.Clone();
        // Eight fives give item 2 zero deviation, so the correlation is refused, and GetMDValue
        // then fails with md left at 0.
        samples[2] = new double[] { 5, 5, 5, 5, 5, 5, 5, 5 };
        MT_Method_Class mt = UnitSpace(samples);
        Assert.False(mt.MakeCorrelation());
        Assert.False(mt.GetMDValue(out double md, new double[] { 1, 2, 5, 10 }));
        Assert.Equal(0, md);
    }

    [Fact]
    public void MDNeedsOneValuePerItem()
    {
        MT_Method_Class mt = UnitSpace(Samples);
        Assert.True(mt.MakeCorrelation());
        Assert.False(mt.GetMDValue(out _, new double[] { 1, 2, 5 }));
    }

    [Fact]
    public void StoredUnitSpaceGivesTheSameMDAndDiagnosis()
    {
        MT_Method_Class made = UnitSpace(Samples);
        Assert.True(made.MakeCorrelation());
        made.MakeDiagnosisItems();
        var groups = new MT_Method_Class[32];
        groups[3] = made;
        var result = new MD_ResultData { fileName = "a.csv", getData = new GroupItems[32] };
        result.getData[3] = new GroupItems();
        result.getData[3].items.Add(new GroupItems.Item { Channel = 1, Time = 100, data = new[] { 1.05 } });
        result.MD_Value[3] = 0.5;
        var stored = new MT_BaseData
        {
            ChannelList = new List<MT_Channel> { new MT_Channel { group_number = 3, sel_ch = 1, measure_time = new uint[] { 100, 200, 300, 400 } } },
            EachGroupData = groups, GroupCount = 1, GroupNumberList = new byte[] { 3 }, DataEnable = true,
            Sample_Data = new List<MD_ResultData> { result },
        };

        // Save and Load, as MTMethodSettingWindow does them; the models are made again after reading.
        var xml = new MemoryStream();
        new XmlSerializer(typeof(MT_BaseData)).Serialize(xml, stored);
        var bd = (MT_BaseData)new XmlSerializer(typeof(MT_BaseData)).Deserialize(new MemoryStream(xml.ToArray()));
        // GroupNumberList[0] is 3, so this picks the group placed at index 3 of the 32-slot array.
        MT_Method_Class restored = bd.EachGroupData[bd.GroupNumberList[0]];
        // two_item_check does not come back from XML, so MakeDiagnosisItems and MakeCorrelation
        // run again before any MD is asked for.
        Assert.Null(restored.two_item_check);
        restored.MakeDiagnosisItems();
        Assert.True(restored.MakeCorrelation());

        double[] shot = { 1.8, 1.0, 6.5, 7.0 };
        made.GetMDValue(out double md, shot);
        restored.GetMDValue(out double restoredMD, shot);
        Assert.Equal(md, restoredMD);
        Assert.Equal(made.ItemDiagnosis(shot), restored.ItemDiagnosis(shot));
        // The Result view reads the sample rows as they were made.
        Assert.Equal(32, bd.EachGroupData.Length);
        Assert.Equal(0.5, bd.Sample_Data[0].MD_Value[3]);
        // Slots that were never assigned come back as NaN in MD_Value and as null in getData, so
        // only group 3 holds data.
        Assert.True(double.IsNaN(bd.Sample_Data[0].MD_Value[0]));
        Assert.Null(bd.Sample_Data[0].getData[0]);
        Assert.Equal(1.05, bd.Sample_Data[0].getData[3].items[0].data[0]);
    }
}
