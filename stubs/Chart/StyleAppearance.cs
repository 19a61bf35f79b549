// Stand-in for the LANNOLOR chart TOC interfaces: the style of a layer or series as its table of contents shows it.
using System.Drawing;
using System.Drawing.Drawing2D;
using LANNOLOR.MapSuite.UserControls.Symbology;

namespace LANNOLOR.Chart.TOC.Interface
{
    public enum PointStyle { None, Circle, Square, Triangle, Diamond, Cross }

    public enum ShapeType { Point, Line, Area }

    public interface IStyleAppearanceBase
    {
        int SourceIndex { get; set; }
        string Target { get; set; }
        string TocGroupName { get; set; }
        string TocSource { get; set; }
        bool Visible { get; set; }
    }

    public interface IStyleAppearance : IStyleAppearanceBase
    {
        bool AllowRemoveFromToc { get; set; }
        Color Color { get; set; }
        DashStyle DashStyle { get; set; }
        bool DashStyleSupport { get; set; }
        int DrawingIndex { get; set; }
        Color LineColor { get; set; }
        Color MarkerColor { get; set; }
        int MarkerSize { get; set; }
        PointStyle MarkerStyle { get; set; }
        bool MarkerSupport { get; set; }
        string Name { get; set; }
        PointStyle PointStyle { get; set; }
        ShapeType ShapeType { get; set; }
        bool ShowMarker { get; set; }
        int Size { get; set; }
        string Title { get; set; }
        int Width { get; set; }
        IMapSuiteSymbology MapSuiteSymbology { get; set; }
    }
}
