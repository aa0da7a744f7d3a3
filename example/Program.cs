using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ObnoTec.Controls;
using ObnoTec.Models;

namespace ObnoTec.Example;

/// <summary>
/// Opens a window with a software-rendered graph of 20 seconds of data made in code: channel 1
/// alternating 4 s of work and rest, a threshold and a stimulation band. Drag across the graph to
/// add a marker.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        GraphBaseControl graph = GraphBaseControl.CreateGraph(GraphEngine.GdiHigh);
        graph.ScaleX = 20;
        graph.ScaleY = 100;
        graph.MaximumX = 20;

        graph.Channel1 = Enumerable.Range(0, 81).Select(i =>
        {
            double time = i * 0.25;
            bool work = (int)(time / 4) % 2 == 0;
            double value = (work ? 60 : 15) + 8 * Math.Sin(time * 3);
            return new Sample(time, value, work ? SampleType.Work : SampleType.Rest);
        }).ToList();

        graph.Threshold1 = new List<Sample>
        {
            new(0, 50, SampleType.Unknown),
            new(8, 45, SampleType.Unknown),
            new(16, 55, SampleType.Unknown)
        };

        graph.Stim1 = Enumerable.Range(0, 5).Select(i => new Sample(i * 4, i % 2 == 0 ? 40 : 0, SampleType.Unknown)).ToList();

        var markers = new ObservableCollection<GraphMarker>();
        graph.Markers = markers;
        graph.IsAddingMarker = true;
        graph.MarkerAdded += (sender, e) => markers.Add(e.Marker);

        new Application().Run(new Window { Title = "ObnoTec graph", Width = 800, Height = 400, Content = graph });
    }
}
