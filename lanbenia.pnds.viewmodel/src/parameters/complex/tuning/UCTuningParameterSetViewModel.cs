/*
 * Presents a TuningSet as a collection of group view models, one per parameter group in the set's
 * order, and disposes them together so each group's parameter subscriptions are released.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.service.tuning.objects;

namespace lanbenia.pnds.viewmodel.parameters.complex.tuning;

public sealed class UCTuningParameterSetViewModel : ObservableRecipient, IDisposable
{
    private readonly TuningSet _tuningParameterSet;
    private          ObservableCollection<UCTuningParameterGroupViewModel> _tuningParameterGroups = [];

    public UCTuningParameterSetViewModel(TuningSet tuningParameterSet)
    {
        this._tuningParameterSet  = tuningParameterSet;
        this.TuningParameterGroups = new ObservableCollection<UCTuningParameterGroupViewModel>();
        foreach (var parameterGroup in tuningParameterSet.ParameterGroups)
        {
            this.TuningParameterGroups.Add(new UCTuningParameterGroupViewModel(parameterGroup));
        }

    }


    public void Dispose()
    {
        // Only the collection currently assigned is disposed, so groups held in a collection
        // replaced through the setter are not reached here.
        foreach (var vm in this._tuningParameterGroups)
        {
            vm.Dispose();
        }
    }


    public ObservableCollection<UCTuningParameterGroupViewModel> TuningParameterGroups
    {
        get => this._tuningParameterGroups;
        set
        {
            this._tuningParameterGroups = value;
            this.OnPropertyChanged(nameof( this.TuningParameterGroups ));
        }
    }
}
