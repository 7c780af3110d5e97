/*
 * Wraps a TuningParameter for the view: most properties read and write through to the parameter,
 * and its Value and IsLinked change notifications are re-raised under this model's property names.
 * A percentage slider adjusts Value in three steps. ClickSliderCommand sets IsSliderClicked. While
 * that flag is set, MoveSliderCommand recomputes SliderValue from SliderPercentage as a preview
 * without touching Value. CalculatePercentageCommand then writes the result into Value and resets
 * the percentage to 0. Dispose detaches the handler from the parameter.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.tuning;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using lanbenia.pnds.service.tuning.objects;

using System;
using System.ComponentModel;

public sealed class UCTuningSliderViewModel: ObservableRecipient, IDisposable
{
    private readonly TuningParameter _tuningParameter;

    // used for percentage calculation
    private sbyte _sliderPercentage;
    private uint _sliderValue;
    private bool _isSliderClicked;

    public UCTuningSliderViewModel(TuningParameter tuningParameter)
    {
        if (tuningParameter == null)
        {
            throw new ArgumentException();
        }

        _tuningParameter = tuningParameter;

        // Removing before adding leaves exactly one subscription of this handler.
        _tuningParameter.PropertyChanged -= TuningParameter_PropertyChanged;
        _tuningParameter.PropertyChanged += TuningParameter_PropertyChanged;
    }

    public void Dispose()
    {
        _tuningParameter.PropertyChanged -= TuningParameter_PropertyChanged;
    }

    private void TuningParameter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The handler detaches itself while it raises its own notifications, so changes made to
        // the parameter during them do not re-enter it; it reattaches at the end.
        _tuningParameter.PropertyChanged -= TuningParameter_PropertyChanged;

        if (e.PropertyName == nameof(TuningParameter.Value))
        {
            OnPropertyChanged(nameof(Value));
        }
        else if (e.PropertyName == nameof(TuningParameter.IsLinked))
        {
            // IsInputAllowed is raised too because its result depends on IsLinked.
            OnPropertyChanged(nameof(IsAllowedLinking));
            OnPropertyChanged(nameof(IsLinked));
            OnPropertyChanged(nameof(IsInputAllowed));
        }

        _tuningParameter.PropertyChanged += TuningParameter_PropertyChanged;
    }

    public ObservableRecipient CurrentControl => this;

    public string ShortName => _tuningParameter.ShortName;

    public string Description => _tuningParameter.Description;

    public uint Value
    {
        get => _tuningParameter.Value;
        set
        {
            _tuningParameter.Value = value;
            OnPropertyChanged(nameof(Value));
        }
    }

    public bool IsLinked
    {
        get => _tuningParameter.IsLinked;
        set
        {
            _tuningParameter.IsLinked = value;
            OnPropertyChanged(nameof(IsLinked));
            OnPropertyChanged(nameof(IsAllowedLinking));
        }
    }

    public bool IsInputAllowed
    {
        get
        {
            var result = true;
            // Input is blocked only when linking is both allowed and active, and then only if the
            // linked sub index is not above this one's; e.g. LinkedSubIndex 3 and SubIndex 1 allow
            // input.
            if (IsAllowedLinking && IsLinked)
            {
                result = _tuningParameter.LinkedSubIndex > _tuningParameter.SubIndex;
            }
            return result;
        }
    }

    public bool IsAllowedLinking => _tuningParameter.IsAllowedLinking;

    public bool IsEnabled
    {
        get => _tuningParameter.IsEnabled;
        set
        {
            _tuningParameter.IsEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));

            // Disabling clears the parameter's errors and warnings; the four notifications below
            // are raised whether or not anything was cleared.
            if (!IsEnabled)
            {
                _tuningParameter.HasErrors = false;
                _tuningParameter.HasWarnings = false;
            }

            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(HasWarnings));
            OnPropertyChanged(nameof(ErrorToolTipMessage));
            OnPropertyChanged(nameof(WarningToolTipMessage));
        }
    }

    public bool HasErrors => _tuningParameter.HasErrors;

    public bool HasWarnings => _tuningParameter.HasWarnings;

    public string ErrorToolTipMessage => _tuningParameter.ErrorMessage;

    public string WarningToolTipMessage => _tuningParameter.WarningMessage;

    #region =========== Sliders =================

    /// <summary>
    /// Positive percentages scale up to triple the value, and negative ones scale down by at most
    /// two thirds. For Value 200: +50 gives 200 + 0.5·2·200 = 400, and −30 gives 200 − 0.2·200 =
    /// 160. For −100 it gives 66.67, which the cast truncates to 66. With Value 0 the fraction
    /// itself is returned, so the result is 1 at +100 and 0 otherwise.
    /// </summary>
    private uint CalculatePercentage()
    {
        double percentageValue;
        var percentage = SliderPercentage / 100.0;

        if (SliderPercentage >= 0)
        {
            if (Value != 0)
            {
                percentageValue = Value + percentage * 2 * Value;
            }
            else
            {
                percentageValue = percentage;
            }
        }
        else
        {
            percentageValue = Value + percentage / 1.5 * Value;
        }

        return (uint)Math.Abs(percentageValue);
    }

    /// <summary>
    /// Each read of this property builds a new command instance.
    /// </summary>
    public RelayCommand CalculatePercentageCommand => new(OnCalculatePercentageCommand);

    private void OnCalculatePercentageCommand()
    {
        // The click flag is cleared first so later move commands stop updating the preview before
        // Value is committed.
        IsSliderClicked = false;
        Value = CalculatePercentage();
        SliderPercentage = 0;
    }

    public sbyte SliderPercentage
    {
        get => _sliderPercentage;
        set
        {
            // Values outside ±100 are ignored without notification, even though sbyte could hold
            // −128 to 127.
            if (value is >= -100 and <= 100)
            {
                _sliderPercentage = value;
                OnPropertyChanged(nameof(SliderPercentage));
            }
        }
    }

    public RelayCommand MoveSliderCommand => new(OnMoveSliderCommand);

    private void OnMoveSliderCommand()
    {
        // Moves are ignored until a click has been registered.
        if (_isSliderClicked)
        {
            SliderValue = CalculatePercentage();
        }
    }

    public uint SliderValue
    {
        get => _sliderValue;
        set
        {
            _sliderValue = value;
            OnPropertyChanged(nameof(SliderValue));
        }
    }

    public RelayCommand ClickSliderCommand => new(OnClickSliderCommand);

    private void OnClickSliderCommand()
    {
        IsSliderClicked = true;
    }

    public bool IsSliderClicked
    {
        get => _isSliderClicked;
        set
        {
            // Notification is raised only on an actual change.
            if (value != _isSliderClicked)
            {
                _isSliderClicked = value;
                OnPropertyChanged(nameof(IsSliderClicked));
            }
        }
    }
        #endregion Sldiers

}
