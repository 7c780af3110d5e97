/*
 * Presents one tuning group by wrapping each parameter of the TuningGroup in a slider view model.
 * For parameters that allow linking, it keeps the Value of a parameter and its partner, found by
 * LinkedIndex and LinkedSubIndex, equal while linking is on. The constructor subscribes to the
 * linkable parameters. AreLinked switches IsLinked on all of them and copies values across, and
 * the PropertyChanged handler mirrors later value edits. Dispose removes these subscriptions and
 * disposes the slider view models, so the model stops holding this instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.service.tuning.objects;

namespace lanbenia.pnds.viewmodel.parameters.complex.tuning;

public sealed class UCTuningParameterGroupViewModel : ObservableRecipient, IDisposable
{
    private readonly TuningGroup _tuningParameterGroup;
    private bool _areLinked;

    /// <summary>
    ///     A list of linked <see cref="TuningParameter" />.
    /// </summary>
    private readonly List<TuningParameter> _linkedTuningParameter;

    private ObservableCollection<UCTuningSliderViewModel> _tuningParameterControls = new();

    public UCTuningParameterGroupViewModel(TuningGroup tuningParameterGroup)
    {
        this._tuningParameterGroup = tuningParameterGroup;
        this.TuningParameterControls = new ObservableCollection<UCTuningSliderViewModel>();

        foreach (var tuningParameter in this._tuningParameterGroup.TuningParameters)
        {
            this.TuningParameterControls.Add(new UCTuningSliderViewModel(tuningParameter));
        }

        this._linkedTuningParameter = this._tuningParameterGroup.TuningParameters.Where(parameter => parameter.IsAllowedLinking).ToList();

        foreach (var parameters in this._linkedTuningParameter)
        {
            // Removing before adding leaves exactly one subscription per parameter, even if the
            // handler was already attached.
            parameters.PropertyChanged -= this.TuningParameter_PropertyChanged;
            parameters.PropertyChanged += this.TuningParameter_PropertyChanged;
        }

        // This check covers all parameters of the group, not only the linkable ones. If any is
        // already linked, AreLinked is set, which marks every linkable parameter as linked and
        // copies its value to its partner.
        if (this._tuningParameterGroup.TuningParameters.Any(parameter => parameter.IsLinked))
        {
            this.AreLinked = true;
        }
    }

    public void Dispose()
    {
        foreach (var parameters in this._linkedTuningParameter)
        {
            parameters.PropertyChanged -= this.TuningParameter_PropertyChanged;
        }
        foreach (var viewModel in this._tuningParameterControls)
        {
            viewModel.Dispose();
        }
    }

    /// <summary>
    ///     Event handler of TuningParameter.PropertyChanged.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event parameter.</param>
    private void TuningParameter_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is TuningParameter currentTuningParameter && currentTuningParameter.IsLinked)
        {
            var linkedTuningParameter = this._tuningParameterGroup.FindTuningParameter(currentTuningParameter.LinkedIndex, currentTuningParameter.LinkedSubIndex);
            // Values are mirrored only when both sides are linked; a missing (null) or unlinked
            // partner leaves the change local.
            if (linkedTuningParameter is { IsLinked: true })
            {
                // Detaching from the sender while its partner is written stops a loop. When the
                // partner's change comes back through this handler and writes the sender's Value,
                // that write no longer re-enters here, so one edit propagates for a single round.
                currentTuningParameter.PropertyChanged -= this.TuningParameter_PropertyChanged;

                if (e.PropertyName == nameof( TuningParameter.Value ))
                {
                    linkedTuningParameter.Value = currentTuningParameter.Value;
                }

                currentTuningParameter.PropertyChanged += this.TuningParameter_PropertyChanged;
            }
        }
    }

    public bool AreLinked
    {
        get => this._areLinked;
        set
        {
            this._areLinked = value;

            foreach (var tuningParameter in this._linkedTuningParameter)
            {
                tuningParameter.IsLinked = this._areLinked;

                if (this._areLinked)
                {
                    // Turning linking on pulls each partner to the linkable parameter's value, so
                    // a linkable parameter at 5 makes its partner 5. Turning it off only clears
                    // IsLinked and leaves the values as they are.
                    var linkedParameter = this._tuningParameterGroup.FindTuningParameter(tuningParameter.LinkedIndex, tuningParameter.LinkedSubIndex);
                    if (linkedParameter is not null)
                    {
                        tuningParameter.PropertyChanged -= this.TuningParameter_PropertyChanged;
                        linkedParameter.Value       =  tuningParameter.Value;
                        tuningParameter.PropertyChanged += this.TuningParameter_PropertyChanged;
                    }
                }
            }
        }
    }

    public bool HasLinkedParameter
    {
        get
        {
            if (this._linkedTuningParameter is { Count: >= 1 })
            {
                return true;
            }

            return false;
        }
    }

    public string CategoryName => this._tuningParameterGroup.CategoryName;

    public ObservableCollection<UCTuningSliderViewModel> TuningParameterControls
    {
        get => this._tuningParameterControls;
        set
        {
            this._tuningParameterControls = value;
            this.OnPropertyChanged(nameof( this.TuningParameterControls ));
        }
    }

    public bool IsExpanded {
        get => this._tuningParameterGroup.IsExpanded;
        set
        {
            this._tuningParameterGroup.IsExpanded = value;
            this.OnPropertyChanged(nameof( this.IsExpanded ));
        }
    }

    public bool IsLevelVisible => true;
}
