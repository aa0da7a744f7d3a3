/*
 * Checks that GLDXHelper.GetColor picks the first of its three colours for Rega, the third for
 * Rest and the second for Work or Unknown, whatever the EMGContinuous flag.
 */
using ObnoTec.Controls.Graphs;
using ObnoTec.Models;
using Xunit;

namespace ObnoTec.Tests;

public class GLDXHelperTests
{
    [Theory]
    [InlineData(SampleType.Rega, 1)]
    [InlineData(SampleType.Work, 2)]
    [InlineData(SampleType.Rest, 3)]
    [InlineData(SampleType.Unknown, 2)]
    [InlineData(SampleType.Rest | SampleType.EMGContinuous, 3)]
    [InlineData(SampleType.Rega | SampleType.EMGContinuous, 1)]
    public void PicksTheColourOfTheSampleKind(SampleType type, int color)
    {
        Assert.Equal(color, GLDXHelper.GetColor(type, 1, 2, 3));
    }
}
