using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Media;

/// <summary>
/// The five wizard steps in a row, with the current one filled.
/// </summary>
public sealed partial class StepIndicator : UserControl
{
    private int currentStep;

    public StepIndicator()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 1 to 5; any other value marks no step.
    /// </summary>
    public int CurrentStep
    {
        get
        {
            return currentStep;
        }
        set
        {
            currentStep = value;
            for (int i = 0; i < StepsPanel.Children.Count; i++)
            {
                Border step = (Border)StepsPanel.Children[i];
                bool current = i + 1 == value;
                step.Background = current ? Brushes.SteelBlue : Brushes.Gainsboro;
                ((TextBlock)step.Child).Foreground = current ? Brushes.White : Brushes.Gray;
                ((TextBlock)step.Child).FontWeight = current ? FontWeights.Bold : FontWeights.Normal;
            }
        }
    }
}
