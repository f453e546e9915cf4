// Stand-in for the pressure plate (a device): the model of two feet that its pressure frames come from.
// Each foot is four pressure zones (heel, outer midfoot, forefoot, toes): ellipses with a dome profile, on a
// matrix of 1 cm cells. The weight moves between the feet and between heel and forefoot over time, so the
// centre of pressure sways while standing and rolls from heel to toe during a step.
namespace PlateStandIn;

public sealed class FootModel
{
    /// <summary>Zones in foot coordinates (cells): U along the foot from the back of the heel, V towards its
    /// outer side, Ru/Rv the ellipse radii.</summary>
    static readonly (double U, double V, double Ru, double Rv)[] Zones =
    {
        (4.0, 0.0, 4.2, 3.2),   // heel
        (11.5, 2.2, 4.8, 1.7),  // outer midfoot
        (18.0, 0.0, 3.6, 4.6),  // forefoot (metatarsal heads)
        (23.0, -0.8, 1.8, 4.0), // toes
    };
    public const double FootLength = 25;

    readonly int _rows, _cols;

    public FootModel(int rows, int cols)
    {
        _rows = rows;
        _cols = cols;
    }

    /// <summary>Both feet standing side by side, toes towards row 0 (left foot on the low columns), t seconds
    /// into a slow sway: the left/right share and the heel/forefoot share each follow two sines.</summary>
    public byte[,] Standing(double t)
    {
        double left = 0.5 + 0.07 * Math.Sin(2 * Math.PI * t / 4.1) + 0.02 * Math.Sin(2 * Math.PI * t / 1.3);
        double front = 0.45 + 0.10 * Math.Sin(2 * Math.PI * t / 3.3 + 1) + 0.02 * Math.Sin(2 * Math.PI * t / 0.9);
        double[] w = { 1.6 * (1 - front), 0.35, 1.6 * front, 0.8 * front };
        var grid = new byte[_rows, _cols];
        double heelRow = _rows / 2.0 + FootLength / 2;
        Draw(grid, heelRow, _cols * 0.3, -1, 0, 0, -1, w, 300 * left);
        Draw(grid, heelRow, _cols * 0.7, -1, 0, 0, 1, w, 300 * (1 - left));
        return grid;
    }

    /// <summary>One foot on the plate during a step across it (walking towards the high columns, as the app
    /// expects before it turns dynamic frames by 90°). tau is the contact phase: 0 heel strike, 1 toe off;
    /// outside 0..1 the plate is empty. Each zone loads and unloads in turn; the total load has the double hump
    /// of a walking step.</summary>
    public byte[,] Step(double tau, bool leftFoot)
    {
        var grid = new byte[_rows, _cols];
        if (tau <= 0 || tau >= 1)
            return grid;
        double[] w = { Bump(tau, 0, 0.55), Bump(tau, 0.12, 0.75), Bump(tau, 0.3, 0.95), Bump(tau, 0.55, 1) };
        double load = 0.75 + 0.35 * Math.Pow(Math.Sin(2 * Math.PI * tau), 2);
        Draw(grid, _rows / 2.0, (_cols - FootLength) / 2, 0, 1, leftFoot ? -1 : 1, 0, w, 230 * load);
        return grid;
    }

    static double Bump(double x, double from, double to) =>
        x > from && x < to ? Math.Sin(Math.PI * (x - from) / (to - from)) : 0;

    /// <summary>Adds one foot: heel at (r0, c0), forward direction (fr, fc), outer side (lr, lc).</summary>
    void Draw(byte[,] grid, double r0, double c0, double fr, double fc, double lr, double lc, double[] w, double amp)
    {
        for (int r = 0; r < _rows; r++)
            for (int c = 0; c < _cols; c++)
            {
                double dr = r + 0.5 - r0, dc = c + 0.5 - c0;
                double u = dr * fr + dc * fc, v = dr * lr + dc * lc;
                double p = 0;
                for (int k = 0; k < Zones.Length; k++)
                {
                    var z = Zones[k];
                    double du = (u - z.U) / z.Ru, dv = (v - z.V) / z.Rv, d = du * du + dv * dv;
                    if (d < 1)
                        p += w[k] * (1 - d);
                }
                grid[r, c] = (byte)Math.Min(0xFE, grid[r, c] + (int)Math.Round(amp * p));
            }
    }

    /// <summary>One 0x0F frame as the app reads it: 0x0F, counter, header length 7, xmin (first row),
    /// ymin (first column), width (rows), height (columns), then the window's values row by row (never 0xFF),
    /// then 0xFF. The window is the box around the loaded cells; an empty plate gives a 0×0 window.</summary>
    public static byte[] Encode(byte[,] grid, int counter)
    {
        int rows = grid.GetLength(0), cols = grid.GetLength(1);
        int x0 = rows, y0 = cols, x1 = -1, y1 = -1;
        for (int i = 0; i < rows; i++)
            for (int j = 0; j < cols; j++)
                if (grid[i, j] > 0)
                {
                    x0 = Math.Min(x0, i); x1 = Math.Max(x1, i);
                    y0 = Math.Min(y0, j); y1 = Math.Max(y1, j);
                }
        if (x1 < 0)
            x0 = y0 = 0;
        int w = x1 - x0 + 1, h = y1 - y0 + 1;
        var frame = new byte[7 + w * h + 1];
        frame[0] = 0x0F;
        frame[1] = (byte)(counter % 250);
        frame[2] = 7;
        frame[3] = (byte)x0; frame[4] = (byte)y0; frame[5] = (byte)w; frame[6] = (byte)h;
        int k = 7;
        for (int i = x0; i <= x1; i++)
            for (int j = y0; j <= y1; j++)
                frame[k++] = Math.Min(grid[i, j], (byte)0xFE);
        frame[k] = 0xFF;
        return frame;
    }
}
