/*
 * Wraps a ScriptingSwitchCase model for data binding. CaseOrderNo, CaseSign and CaseValue read and
 * write straight through to the model and raise change notifications. CanMoveUp and CanMoveDown
 * are flags kept only here and set by the caller. IsDefaultCase is fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

public class ScriptingSwitchCaseViewModel : ObservableObject {
    private readonly ScriptingSwitchCase _model;

    /// <summary>
    /// These flags are not stored in the model, so whatever reorders the cases must refresh them
    /// itself.
    /// </summary>
    private bool _canMoveUp;
    private bool _canMoveDown;

    public ScriptingSwitchCaseViewModel(ScriptingSwitchCase model, bool isDefaultCase) {
        _model = model;
        IsDefaultCase = isDefaultCase;
    }

    public ScriptingSwitchCase Model => _model;
    public bool IsDefaultCase { get; }

    /// <summary>
    /// The setter writes into the model at once, so the model holds the new order without a
    /// separate copy-back step.
    /// </summary>
    public int CaseOrderNo {
        get => _model.CaseOrderNo;
        set {
            _model.CaseOrderNo = value;
            OnPropertyChanged(nameof(CaseOrderNo));
        }
    }

    /// <summary>
    /// This setter, like the others here, raises a notification on every assignment, even when the
    /// value is unchanged.
    /// </summary>
    public bool CanMoveUp {
        get => _canMoveUp;
        set {
            _canMoveUp = value;
            OnPropertyChanged(nameof(CanMoveUp));
        }
    }

    public bool CanMoveDown {
        get => _canMoveDown;
        set {
            _canMoveDown = value;
            OnPropertyChanged(nameof(CanMoveDown));
        }
    }

    public string CaseSign {
        get => _model.CaseSign;
        set {
            _model.CaseSign = value;
            OnPropertyChanged(nameof(CaseSign));
        }
    }

    public string CaseValue {
        get => _model.CaseValue;
        set {
            _model.CaseValue = value;
            OnPropertyChanged(nameof(CaseValue));
        }
    }
}
