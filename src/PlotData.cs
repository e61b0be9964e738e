using UnityEngine;

/// <summary>
/// The stimulus plots StimulusCollectionRenderer.GenerateGraphic can draw.
/// </summary>
public enum PlotType
{
    SimpleSpectrogram,
    DetailedSpectrogram,
    LinePlot,
    Envelope,
    PowerPlot
}

/// <summary>
/// A rendered plot.
/// </summary>
public abstract class PlotData
{
    public Texture2D plot;
}

/// <summary>
/// A plot with the ranges its axes span (x across, y up).
/// </summary>
public class SimplePlotData : PlotData
{
    public Vector2 xBounds;
    public Vector2 yBounds;
}

/// <summary>
/// The blank plot of a collection without stimuli.
/// </summary>
public class EmptyPlotData : PlotData
{
}

public static class PlotUtility
{
    /// <summary>
    /// Draws a line between two pixels (Bresenham); pixels outside the texture are skipped, and
    /// ends far outside it are pulled to its border first.
    /// </summary>
    public static void DrawLine(int x1, int y1, int x2, int y2, Texture2D tex, Color color)
    {
        x1 = System.Math.Clamp(x1, -1, tex.width);
        x2 = System.Math.Clamp(x2, -1, tex.width);
        y1 = System.Math.Clamp(y1, -1, tex.height);
        y2 = System.Math.Clamp(y2, -1, tex.height);
        int dx = System.Math.Abs(x2 - x1);
        int dy = -System.Math.Abs(y2 - y1);
        int stepX = x1 < x2 ? 1 : -1;
        int stepY = y1 < y2 ? 1 : -1;
        int error = dx + dy;
        while (true)
        {
            if (x1 >= 0 && x1 < tex.width && y1 >= 0 && y1 < tex.height) tex.SetPixel(x1, y1, color);
            if (x1 == x2 && y1 == y2) break;
            int doubled = 2 * error;
            if (doubled >= dy)
            {
                error += dy;
                x1 += stepX;
            }

            if (doubled <= dx)
            {
                error += dx;
                y1 += stepY;
            }
        }
    }
}
