// Stand-in for SciChart that draws nothing, written from the project's callers.
namespace SciChart.Charting
{
    /// <summary>The render engine switch; there is no engine, so both members do nothing.</summary>
    public static class VisualXcceleratorEngine
    {
        public static bool UseAutoShutdown { get; set; }

        public static void RestartEngine(object? renderSettings)
        {
        }
    }
}
