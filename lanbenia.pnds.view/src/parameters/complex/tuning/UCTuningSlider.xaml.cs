/*
 * Code-behind for a slider control that turns clicks into slider focus and arrow or page keys into
 * view-model updates. Key presses change SliderPercentage and then run the click and move
 * commands, while key releases run the percentage calculation command.
 */
using System.Windows.Controls;
using System.Windows.Input;

using lanbenia.pnds.viewmodel.parameters.complex.tuning;
using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.view.parameters.complex.tuning;

public partial class UCTuningSlider : UserControl
{
public UCTuningSlider()
{
	WpfApplicationInvoker.InvokeAsync(() => InitializeComponent());
}
/// <summary>
/// Handling the click here stops it from bubbling further once focus has moved to the slider.
/// </summary>
void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
{
	slider.Focus();
	e.Handled = true;
}

void Slider_PreviewKeyUp(object sender, KeyEventArgs e)
{
	if (DataContext is not UCTuningSliderViewModel viewModel)
		return;

	switch (e.Key)
	{
	case Key.PageUp:
	case Key.PageDown:
	case Key.Up:
	case Key.Down:
		viewModel.CalculatePercentageCommand.Execute(null);
		break;
	}
	e.Handled = true;
}

/// <summary>
/// Up and PageUp add 1, and Down and PageDown subtract 1; the step becomes 5 when Shift is the only
/// modifier, so 40 becomes 45 with Shift+Up.
/// </summary>
void Slider_PreviewKeyDown(object sender, KeyEventArgs e)
{
	if (DataContext is not UCTuningSliderViewModel viewModel)
		return;

	switch (e.Key)
	{
	case Key.PageUp:
	case Key.Up:
		if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
			viewModel.SliderPercentage += 5;
		else
			viewModel.SliderPercentage += 1;
		viewModel.ClickSliderCommand.Execute(null);
		viewModel.MoveSliderCommand.Execute(null);
		break;
	case Key.PageDown:
	case Key.Down:
		if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
			viewModel.SliderPercentage -= 5;
		else
			viewModel.SliderPercentage -= 1;
		viewModel.ClickSliderCommand.Execute(null);
		viewModel.MoveSliderCommand.Execute(null);
		break;
	}
	// Every key is marked handled, so the slider's own KeyDown stepping never moves it a second
	// time.
	e.Handled = true;
}
}
