// Stand-in for SciChart that draws nothing, written from the project's callers.
using System.Collections.ObjectModel;
using System.Windows;
using SciChart.Charting.Visuals.Annotations;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>A chart modifier of a surface.</summary>
    public interface IChartModifier
    {
    }

    /// <summary>Holds the modifiers of one surface.</summary>
    public class ModifierGroup : FrameworkElement, IChartModifier
    {
        public ObservableCollection<IChartModifier> ChildModifiers { get; } = new ObservableCollection<IChartModifier>();
    }

    public enum ShowTooltipOptions
    {
        MouseOver,
    }

    /// <summary>Holds vertical cursor lines and their tooltip settings; shows no slice or tooltip.</summary>
    public class VerticalSliceModifier : FrameworkElement, IChartModifier
    {
        public static readonly DependencyProperty TooltipTemplateProperty = DependencyProperty.RegisterAttached(
            "TooltipTemplate", typeof(DataTemplate), typeof(VerticalSliceModifier));

        public static readonly DependencyProperty TooltipContainerStyleProperty = DependencyProperty.RegisterAttached(
            "TooltipContainerStyle", typeof(Style), typeof(VerticalSliceModifier));

        public ShowTooltipOptions ShowTooltipOn { get; set; }

        public bool ShowAxisLabels { get; set; }

        public bool UseInterpolation { get; set; }

        public ObservableCollection<VerticalLineAnnotation> VerticalLines { get; } = new ObservableCollection<VerticalLineAnnotation>();

        public static void SetTooltipTemplate(DependencyObject element, DataTemplate value) =>
            element.SetValue(TooltipTemplateProperty, value);

        public static void SetTooltipContainerStyle(DependencyObject element, Style? value) =>
            element.SetValue(TooltipContainerStyleProperty, value);
    }
}
