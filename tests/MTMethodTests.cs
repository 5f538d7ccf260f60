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
}
