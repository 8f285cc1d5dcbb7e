// Stand-in for SciChart that draws nothing, written from the project's callers.
namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    /// <summary>Z values on an evenly spaced X/Y grid: X from xStart by xStep, Y from yStart by yStep.</summary>
    public class UniformHeatmapDataSeries<TX, TY, TZ> : IDataSeries
    {
        private readonly TZ[,] _zValues;
        private readonly TX _xStart;
        private readonly TX _xStep;
        private readonly TY _yStart;
        private readonly TY _yStep;

        public UniformHeatmapDataSeries(TZ[,] zValues, TX xStart, TX xStep, TY yStart, TY yStep)
        {
            _zValues = zValues;
            _xStart = xStart;
            _xStep = xStep;
            _yStart = yStart;
            _yStep = yStep;
        }

        public string? SeriesName { get; set; }
    }
}
