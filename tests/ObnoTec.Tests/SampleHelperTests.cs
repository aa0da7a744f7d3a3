using System.Linq;
using ObnoTec.Controls.Graphs;
using ObnoTec.Models;
using Xunit;

namespace ObnoTec.Tests;

public class SampleHelperTests
{
    // One sample a second from 0 to 9; at 10 px a second and offset 2, sample t sits at 10 * (t - 2).
    private static readonly Sample[] Points = Enumerable.Range(0, 10).Select(t => new Sample(t, 1, SampleType.Work)).ToArray();

    [Theory]
    [InlineData(2f, 0f, 2, 7)] // x = 0 is the left edge itself; x = 50 the right edge
    [InlineData(2f, 5f, 1, 8)] // thickness widens both edges
    [InlineData(20f, 0f, 9, 9)] // every sample left of the view
    [InlineData(-100f, 0f, 0, 0)] // every sample right of the view
    public void FindsTheSamplesThatReachOverEachEdge(float offset, float thickness, int first, int last)
    {
        Assert.Equal(first, SampleHelper.FindFirst(10f, offset, thickness, Points));
        Assert.Equal(last, SampleHelper.FindLast(50f, 10f, offset, thickness, Points));
    }
}
