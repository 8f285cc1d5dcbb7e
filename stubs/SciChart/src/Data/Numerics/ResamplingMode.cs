// Stand-in for SciChart that draws nothing, written from the project's callers.
namespace SciChart.Data.Numerics
{
    /// <summary>How a line series thins its points for display (nothing is displayed here).</summary>
    public enum ResamplingMode
    {
        MinMax,
    }
}
