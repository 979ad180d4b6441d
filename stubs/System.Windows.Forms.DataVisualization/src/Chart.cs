// Stand-in for System.Windows.Forms.DataVisualization's Chart: a Windows Forms control that draws
// each series as a line over the range of its points, on screen and into a PNG file.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting;

public class Chart : Control
{
    private static readonly Color[] Palette = { Color.RoyalBlue, Color.OrangeRed, Color.SeaGreen, Color.DarkViolet };

    public Chart()
    {
        ChartAreas = new ChartAreaCollection(this);
        Series = new SeriesCollection(this);
        BackColor = Color.White;
        DoubleBuffered = true;
        SetStyle(ControlStyles.ResizeRedraw, true);
    }

    public ChartAreaCollection ChartAreas { get; }

    public SeriesCollection Series { get; }

    /// <summary>
    /// Draws the chart at its current Width and Height into an image file.
    /// </summary>
    public void SaveImage(string imageFileName, ChartImageFormat format)
    {
        using (Bitmap bitmap = new Bitmap(Width, Height))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(BackColor);
                Draw(graphics, bitmap.Size);
            }
            // The format argument is not used and the file is always PNG, whereas the real Chart
            // writes the format it is given.
            bitmap.Save(imageFileName, ImageFormat.Png);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Draw(e.Graphics, ClientSize);
    }

    /// <summary>
    /// Nothing is plotted until a chart area exists. The axes span the points of all series, and
    /// their ends are labelled with the smallest and largest values.
    /// </summary>
    private void Draw(Graphics graphics, Size size)
    {
        Rectangle plot = new Rectangle(60, 10, size.Width - 75, size.Height - 20 - 2 * Font.Height);
        if (ChartAreas.Count == 0 || plot.Width <= 0 || plot.Height <= 0)
        {
            return;
        }

        double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
        foreach (Series series in Series)
        {
            foreach ((double x, double y) in series.Points.Items)
            {
                xMin = Math.Min(xMin, x);
                xMax = Math.Max(xMax, x);
                yMin = Math.Min(yMin, y);
                yMax = Math.Max(yMax, y);
            }
        }

        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
        graphics.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
        if (xMin > xMax)
        {
            return;
        }
        if (xMax == xMin)
        {
            xMax = xMin + 1;
        }
        if (yMax == yMin)
        {
            yMin -= 1;
            yMax += 1;
        }

        // Only the axis ends get labels and no grid is drawn; the real Chart labels axes at
        // regular intervals and draws grid lines.
        graphics.DrawString(yMax.ToString("G5"), Font, Brushes.Black, 2, plot.Top);
        graphics.DrawString(yMin.ToString("G5"), Font, Brushes.Black, 2, plot.Bottom - Font.Height);
        graphics.DrawString(xMin.ToString("G5"), Font, Brushes.Black, plot.Left, plot.Bottom + 4);
        string xMaxText = xMax.ToString("G5");
        graphics.DrawString(xMaxText, Font, Brushes.Black, plot.Right - graphics.MeasureString(xMaxText, Font).Width, plot.Bottom + 4);

        for (int i = 0; i < Series.Count; i++)
        {
            PointF[] points = Series[i].Points.Items
                .Select(p => new PointF(
                    plot.Left + (float)((p.X - xMin) / (xMax - xMin) * plot.Width),
                    plot.Bottom - (float)((p.Y - yMin) / (yMax - yMin) * plot.Height)))
                .ToArray();
            using (Pen pen = new Pen(Palette[i % Palette.Length], 2))
            {
                if (points.Length > 1)
                {
                    graphics.DrawLines(pen, points);
                }
                else if (points.Length == 1)
                {
                    graphics.DrawEllipse(pen, points[0].X - 2, points[0].Y - 2, 4, 4);
                }
            }
        }
    }
}

public enum ChartImageFormat
{
    /// <summary>
    /// Only Png exists here; the real enumeration also has Bmp, Jpeg, Gif and others.
    /// </summary>
    Png
}
