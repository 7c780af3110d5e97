/*
 * Backs the editor for a single scripting command. It loads a ScriptingCommand into editable
 * fields, shows and validates the inputs that fit the chosen command type, and raises Apply or
 * Cancel for its host. Choosing a command type runs DefineCommandInput, which clears every input
 * and sets the visibility flags that later steer validation, OD data type lookup and number
 * conversion. Writes to editable properties go through MutateWithHistory, which snapshots the
 * state before each change for undo and redo. The _isApplyingProgrammaticChange flag makes nested
 * setter calls, loading and restoring apply directly, so one user action yields one history step,
 * while validity and undefined-variable warnings are recomputed from the current fields whenever
 * they are read.
 */
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using lanbenia.pnds.model;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.application.shared;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.services.nanolib;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

using Serilog;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition
{
  /// <summary>
  /// Editable properties record history through MutateWithHistory. Visibility and validity flags
  /// are set directly, because they follow from the command type and the entered text rather than
  /// being user state.
  /// </summary>
  public class ScriptingCommandDefinitionViewModel : BaseDetachableViewModel
  {
    private readonly IDialogService _dialogService;
    private readonly IDialogMessage _dialogMessageService;
    private readonly IObjectDictionaryService _odService;

    /// <summary>
    /// All enum values in declaration order; the constructor selects the first one as the initial
    /// command type.
    /// </summary>
    private readonly List<ScriptingCommandType> _availableCommandTypes;

    private readonly IReadOnlyList<string> _compareItems;

    private readonly IReadOnlyList<string> _exitScopeItems;

    /// <summary>
    /// Pairs each exit scope key with its display text from GetExitScopeDisplayText, built once in
    /// the constructor.
    /// </summary>
    private readonly IReadOnlyList<ExitScopeOption> _exitScopeOptions;

    private readonly List<ScriptingFormat> _numberFormats;

    private readonly List<ObjectEntryDataType> _allDataTypes;

    /// <summary>
    /// Holds the cast of ushort.MaxValue whenever no OD entry type has been found; the constructor
    /// and FindOdDataType both assign that reset value.
    /// </summary>
    private ObjectEntryDataType _odDataType;

    /// <summary>
    /// Bit width of the current OD data type, or 0 when it is unknown; bit number and bit mask
    /// validation and the requirement texts use it as their upper bound.
    /// </summary>
    private sbyte _odBitLength;

    private string _compareItem;
    private string _exitScope;
    private ScriptingFormat _selectedNumberFormat;
    private ScriptingCommandType _selectedCommandType;

    private bool _isValidOdInput;
    private bool _isValidOdOutput;
    private bool _isVisibleParameterInput;
    private bool _isVisibleParameterOutput;
    private bool _isVisibleOdInput;
    private bool _isVisibleOdOutput;
    private bool _isVisibleComparison;
    private bool _isVisibleExitScope;
    private bool _isAllowedTimeout;
    private bool _isUsedOdActualValue;
    private bool _isAllowedBitNumber;
    private bool _isBitToggleAvailable;
    private bool _isUsedBitMask;
    private bool _isVisibleNumberFormat;
    private bool _parameterBitValue;
    private bool _isUsedTimeoutFlag;

    /// <summary>
    /// Null means no variable list has been supplied, and in that case no undefined-variable
    /// warning is ever reported.
    /// </summary>
    private HashSet<string>? _knownVariables;

    /// <summary>
    /// Memo for GetUndefinedParameter2Variables, keyed on the Parameter2 text, the command type and
    /// the identity of the known-variables set. A null Variables marks an empty cache.
    /// </summary>
    private (string Parameter2, ScriptingCommandType CommandType, HashSet<string>? KnownVariables, List<string>? Variables) _undefinedParameter2Cache;

    /// <summary>
    /// Created lazily by ApplyCommand and kept, so OnPropertyChanged can re-evaluate its CanExecute
    /// after every property change.
    /// </summary>
    private RelayCommand? _applyCommand;

    /// <summary>
    /// True while a change is being recorded, loaded, undone or redone. Any MutateWithHistory call
    /// made during that time applies directly, so cascaded setter calls end up in the enclosing
    /// step.
    /// </summary>
    private bool _isApplyingProgrammaticChange;

    /// <summary>
    /// Null until LoadCommand or OnApply runs; while it is null, HasUnappliedChanges reports true.
    /// </summary>
    private CommandSnapshot? _loadedSnapshot;

    public ScriptingCommandDefinitionViewModel()
    {
      // Raising the flag keeps the initial setter calls below out of the undo history.
      _isApplyingProgrammaticChange = true;
      _compareItems = ScriptExecution.CompareItems;
      _compareItem = _compareItems[0];
      _exitScopeItems = ScriptExecution.ExitScopes;
      _exitScopeOptions = _exitScopeItems.Select(scope => new ExitScopeOption(scope, GetExitScopeDisplayText(scope))).ToList();
      _exitScope = _exitScopeItems[0];
      _availableCommandTypes = Enum.GetValues<ScriptingCommandType>().ToList();
      // Going through the property runs DefineCommandInput, so visibility flags, captions and
      // inputs start in the state for the first command type.
      SelectedCommandType = _availableCommandTypes.FirstOrDefault();

      _numberFormats = Enum.GetValues<ScriptingFormat>().ToList();
      // Int and UInt, which read as decimal like Dec, are not offered for selection; a loaded
      // command with either is shown as Dec.
      _numberFormats.Remove(ScriptingFormat.Int);
      _numberFormats.Remove(ScriptingFormat.UInt);
      // Assigned to the field, not the property, so no numeric conversion or history entry happens
      // during construction.
      _selectedNumberFormat = _numberFormats.FirstOrDefault();

      _allDataTypes = Enum.GetValues<ObjectEntryDataType>().ToList();
      // The setter also runs ConvertNumericArguments and ShowBitNumberInfo, which work on the
      // empty inputs left by the type selection above.
      OdDataType = (ObjectEntryDataType)ushort.MaxValue;

      _dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
      _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
      _odService = IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();
      _isApplyingProgrammaticChange = false;
    }

    private string _parameter1 = string.Empty;
    private string _parameter2 = string.Empty;
    /// <summary>
    /// Last non-empty Parameter2 value. IsUsedOdActualValue writes it back when the actual-value
    /// option is switched off.
    /// </summary>
    private string _backupParameter2 = string.Empty;

    private string _parameterBitNumber = string.Empty;
    private string _parameterBitMask = string.Empty;
    private string _labelBitNumberRange = string.Empty;

    private string _parameterTimeout = string.Empty;
    private string _parameterTimeoutFlag = string.Empty;

    private string _parameterOneCaption = string.Empty;
    private string _parameterTwoCaption = string.Empty;

    // --- Undo/Redo ---------------------------------------------------------------------------------------------------
    // Undo/Redo records property changes grouped by a context-aware coalescing key, so e.g. consecutive keystrokes in
    // the parameter text box become a single step. LoadCommand resets the history, so changes performed while loading a
    // command are not recorded.

    private readonly UndoRedoHistory<CommandSnapshot> _history = new();

    /// <summary>
    /// Holds only the user-editable fields. Record struct equality compares every member by value,
    /// which HasUnappliedChanges relies on to detect edits.
    /// </summary>
    private readonly record struct CommandSnapshot(ScriptingCommandType CommandType, ScriptingFormat NumberFormat, string CompareItem, string ExitScope,
      string Parameter1, string Parameter2, string ParameterBitNumber, string ParameterBitMask, bool IsUsedBitMask,
      bool ParameterBitValue, string ParameterTimeout, string ParameterTimeoutFlag, bool IsUsedTimeoutFlag,
      bool IsUsedOdActualValue);

    /// <summary>
    /// Applies a change to the view model state. Changes that are not the result of undo/redo are recorded in the history
    /// under the given coalescing key; changes without a key are always recorded as their own history step.
    /// </summary>
    /// <param name="groupKey">The coalescing key, or <see langword="null"/> to always record a separate step.</param>
    /// <param name="applyChange">The action performing the change on the view model.</param>
    private void MutateWithHistory(string groupKey, Action applyChange)
    {
      // A nested call from another setter, or a call made during load or undo/redo, is applied
      // without a snapshot of its own.
      if (_isApplyingProgrammaticChange)
      {
        applyChange();
        return;
      }

      // The flag stays raised while applyChange runs, so every setter it triggers folds into this
      // single recorded step.
      _isApplyingProgrammaticChange = true;
      try
      {
        // The snapshot is taken before the change and handed to the history as the state to return
        // to on undo.
        CommandSnapshot before = CaptureSnapshot();
        applyChange();
        _history.RecordChange(groupKey, before);
      }
      finally
      {
        _isApplyingProgrammaticChange = false;
      }

      // Raised only after the flag is cleared, so the CanUndo and CanRedo bindings read the
      // updated history.
      OnPropertyChanged(nameof(CanUndo));
      OnPropertyChanged(nameof(CanRedo));
    }

    private CommandSnapshot CaptureSnapshot()
    {
      // Reads backing fields directly, so capturing a snapshot triggers no setter logic.
      return new CommandSnapshot(
        _selectedCommandType,
        _selectedNumberFormat,
        _compareItem,
        _exitScope,
        _parameter1,
        _parameter2,
        _parameterBitNumber,
        _parameterBitMask,
        _isUsedBitMask,
        _parameterBitValue,
        _parameterTimeout,
        _parameterTimeoutFlag,
        _isUsedTimeoutFlag,
        _isUsedOdActualValue);
    }

    private void RestoreSnapshot(CommandSnapshot snapshot)
    {
      // Restore writable state only and let the property setters coordinate follow-up state without
      // recording the restore as a regular history entry.

      SelectedCommandType = snapshot.CommandType;
      // The command type comes first because its setter runs DefineCommandInput, which clears
      // every input. All later assignments then overwrite that cleared state, and setting the
      // format converts only the empty parameters.
      SelectedNumberFormat = snapshot.NumberFormat;
      CompareItem = snapshot.CompareItem;
      ExitScope = snapshot.ExitScope;
      // Set before ParameterBitValue, because enabling the mask forces the bit value to true; the
      // value restored afterwards wins.
      IsUsedBitMask = snapshot.IsUsedBitMask;
      // Set before Parameter2, because this setter overwrites Parameter2 with the backup or with
      // an empty string.
      IsUsedOdActualValue = snapshot.IsUsedOdActualValue;
      Parameter1 = snapshot.Parameter1;
      Parameter2 = snapshot.Parameter2;
      ParameterBitNumber = snapshot.ParameterBitNumber;
      ParameterBitMask = snapshot.ParameterBitMask;
      ParameterBitValue = snapshot.ParameterBitValue;
      ParameterTimeout = snapshot.ParameterTimeout;
      ParameterTimeoutFlag = snapshot.ParameterTimeoutFlag;
      IsUsedTimeoutFlag = snapshot.IsUsedTimeoutFlag;
    }

    public bool CanUndo => _history.CanUndo;

    public bool CanRedo => _history.CanRedo;

    /// <summary>
    /// Indicates whether the current state differs from the last committed (applied or loaded) command definition. Used
    /// by the dialog to decide whether to ask for unsaved changes on close.
    /// </summary>
    public bool HasUnappliedChanges
    {
      get
      {
        // Without a committed snapshot every state counts as unsaved.
        if (!_loadedSnapshot.HasValue)
        {
          return true;
        }

        CommandSnapshot loaded = _loadedSnapshot.Value;
        // Compares all snapshot members; for example, a Parameter1 edited from "10" to "11" and
        // back to "10" counts as unchanged.
        return CaptureSnapshot() != loaded;
      }
    }

    /// <summary>
    /// Reverts the most recently recorded change.
    /// </summary>
    public void Undo()
    {
      // Does nothing when the history is empty, so the command can be bound without a CanExecute
      // check.
      if (!_history.CanUndo)
      {
        return;
      }

      _isApplyingProgrammaticChange = true;
      try
      {
        CommandSnapshot current = CaptureSnapshot();
        // The history receives the current state and returns the snapshot to restore; the raised
        // flag keeps the restoring setters from being recorded.
        RestoreSnapshot(_history.Undo(current));
      }
      finally
      {
        _isApplyingProgrammaticChange = false;
      }

      OnPropertyChanged(nameof(CanUndo));
      OnPropertyChanged(nameof(CanRedo));
    }

    /// <summary>
    /// Re-applies the most recently undone change.
    /// </summary>
    public void Redo()
    {
      if (!_history.CanRedo)
      {
        return;
      }

      _isApplyingProgrammaticChange = true;
      try
      {
        CommandSnapshot current = CaptureSnapshot();
        // Mirrors Undo: the current state goes to the history and the returned snapshot is
        // restored without being recorded.
        RestoreSnapshot(_history.Redo(current));
      }
      finally
      {
        _isApplyingProgrammaticChange = false;
      }

      OnPropertyChanged(nameof(CanUndo));
      OnPropertyChanged(nameof(CanRedo));
    }

    public ICommand UndoCommand => new RelayCommand(Undo);

    public ICommand RedoCommand => new RelayCommand(Redo);

    /// <summary>
    /// Sets the script variable names that are currently defined. The dialog uses this for warnings only; applies
    /// and runtime checks are not blocked by undefined variable names.
    /// </summary>
    public void SetKnownVariables(IEnumerable<string> variableNames)
    {
      // A null argument switches warnings off. Any other argument builds a new case-sensitive set
      // whose new identity also invalidates the Parameter2 warning cache.
      _knownVariables = variableNames == null
        ? null
        : new HashSet<string>(variableNames, StringComparer.Ordinal);
      // All three warning groups depend on the variable set, so all are refreshed.
      RaiseWarningsChanged(true, true, true);
    }

    private bool IsUndefinedVariable(string value)
    {
      // Only text that is exactly one variable name can count as undefined; numbers and
      // expressions never do.
      return _knownVariables != null
        && !string.IsNullOrEmpty(value)
        && ScriptValidationHelper.Regex_ExactVariableName.IsMatch(value)
        && !_knownVariables.Contains(value);
    }

    private static bool IsNumericOrVariable(string value)
    {
      // Accepts either a numeric literal or a single variable name, as used for target values.
      return ScriptValidationHelper.Regex_NumericValue.IsMatch(value) || ScriptValidationHelper.Regex_ExactVariableName.IsMatch(value);
    }

    private static bool IsValidMilliseconds(string value, int minimum)
    {
      // Empty text is invalid here; callers that allow an empty value check for it beforehand.
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }
      // A variable name is accepted without a range check, because its value is only known when
      // the script runs.
      if (ScriptValidationHelper.Regex_ExactVariableName.IsMatch(value))
      {
        return true;
      }

      try
      {
        // Sleep passes a minimum of 1 and the timeout a minimum of 0, so "0" is a valid timeout
        // but not a valid delay.
        return ScriptExecution.ParseMilliseconds(value) >= minimum;
      }
      catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException)
      {
        return false;
      }
    }

    /// <summary>
    /// The Apply command's CanExecute uses this; OnApply also checks the timeout flag, which is not
    /// part of this expression.
    /// </summary>
    public bool IsValidCommand => IsValidParameter1 && IsValidParameter2 && IsValidParameterBitNumber
      && IsValidParameterBitMask && IsValidParameterTimeout;

    public string Parameter1Requirements => SelectedCommandType switch
    {
      ScriptingCommandType.ReadOd or ScriptingCommandType.CalculateFormula =>
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_VariableName,
      ScriptingCommandType.Sleep =>
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_DelayMs,
      _ => string.Empty
    };

    public string Parameter2Requirements => SelectedCommandType switch
    {
      ScriptingCommandType.WriteOd or ScriptingCommandType.WaitFor =>
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_TargetValue,
      ScriptingCommandType.CalculateFormula =>
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_Equation,
      _ => string.Empty
    };

    public string OdAddressRequirements =>
      Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_OdAddress;

    public string TimeoutRequirements =>
      Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_Timeout;

    /// <summary>
    /// With a 16-bit type the placeholder receives 15, the highest valid bit number; without a
    /// known type a fixed hint is shown instead.
    /// </summary>
    public string BitNumberRequirements => _odBitLength < 1
      ? Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_BitNumberNoOdEntry
      : FormatRequirements(
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_BitNumber,
        _odBitLength - 1);

    /// <summary>
    /// With a 16-bit type the placeholders receive 16 and "0xFFFF".
    /// </summary>
    public string BitMaskRequirements => _odBitLength < 1
      ? Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_BitNumberNoOdEntry
      : FormatRequirements(
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_BitMask,
        _odBitLength, $"0x{GetMaxMaskValue(_odBitLength):X}");

    internal static string FormatRequirements(string format, params object[] arguments)
    {
      try
      {
        // Formatting uses the current culture, so numbers in the hint follow the user's locale.
        return string.Format(CultureInfo.CurrentCulture, format, arguments);
      }
      catch (FormatException ex)
      {
        // Avoid breaking the UI when a localized resource contains invalid placeholders.
        Log.Warning(ex, "Invalid placeholders in scripting requirements text '{Format}'", format);
        // On a malformed placeholder the raw resource text is shown instead.
        return format;
      }
    }

    internal static ulong GetMaxMaskValue(int bitLength)
    {
      if (bitLength < 1)
      {
        return 0;
      }

      // For 8 bits the result is 0xFF. Widths of 64 and above return ulong.MaxValue directly,
      // because C# masks a 64-bit shift count to six bits, so 1UL << 64 would equal 1 and the
      // result would be 0.
      return bitLength >= 64 ? ulong.MaxValue : (1UL << bitLength) - 1UL;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      // Every property change re-evaluates whether Apply is enabled, once the command has been
      // created.
      _applyCommand?.NotifyCanExecuteChanged();

      bool changedCommandType = e.PropertyName == nameof(SelectedCommandType);
      // Only changes that can alter a warning trigger the refresh; a command type change refreshes
      // all three groups.
      if (changedCommandType || e.PropertyName is nameof(Parameter1) or nameof(Parameter2) or nameof(ParameterTimeout))
      {
        RaiseWarningsChanged(changedCommandType || e.PropertyName == nameof(Parameter1),
          changedCommandType || e.PropertyName == nameof(Parameter2),
          changedCommandType || e.PropertyName == nameof(ParameterTimeout));
      }
    }

    private void RaiseWarningsChanged(bool includeParameter1, bool includeParameter2, bool includeTimeout)
    {
      if (includeParameter1)
      {
        // Calls the base method directly, so these notifications neither re-enter this override
        // nor re-notify the Apply command.
        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasParameter1Warning)));
        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Parameter1Warning)));
      }
      if (includeParameter2)
      {
        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasParameter2Warning)));
        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Parameter2Warning)));
      }
      if (includeTimeout)
      {
        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasTimeoutWarning)));
        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimeoutWarning)));
      }
    }

    /// <summary>
    /// Indicates whether the delay value contains a variable name that is not currently defined (warning only).
    /// </summary>
    public bool HasParameter1Warning =>
      SelectedCommandType == ScriptingCommandType.Sleep
      && IsValidParameter1
      && IsUndefinedVariable(_parameter1);

    /// <summary>
    /// A delay that is a known variable, a number or invalid text produces no warning.
    /// </summary>
    public string Parameter1Warning =>
      HasParameter1Warning ? FormatUndefinedVariablesWarning(new[] { _parameter1 }) : string.Empty;

    /// <summary>
    /// Indicates whether the equation or target value references undefined variable names (warning only).
    /// </summary>
    public bool HasParameter2Warning =>
      IsValidParameter2 && GetUndefinedParameter2Variables().Count > 0;

    /// <summary>
    /// Both this property and HasParameter2Warning call GetUndefinedParameter2Variables; the cache
    /// lets the second call reuse the first result.
    /// </summary>
    public string Parameter2Warning =>
      HasParameter2Warning ? FormatUndefinedVariablesWarning(GetUndefinedParameter2Variables()) : string.Empty;

    /// <summary>
    /// Indicates whether the timeout value contains an undefined variable name (warning only).
    /// </summary>
    public bool HasTimeoutWarning =>
      SelectedCommandType == ScriptingCommandType.WaitFor
      && IsValidParameterTimeout
      && IsUndefinedVariable(_parameterTimeout);

    /// <summary>
    /// Only WaitFor commands have a timeout that can warn.
    /// </summary>
    public string TimeoutWarning =>
      HasTimeoutWarning ? FormatUndefinedVariablesWarning(new[] { _parameterTimeout }) : string.Empty;

    private List<string> GetUndefinedParameter2Variables()
    {
      // The cache is reused only if the text, the command type and the identical variable-set
      // instance all match.
      var cache = _undefinedParameter2Cache;
      if (cache.Variables != null
        && cache.Parameter2 == _parameter2
        && cache.CommandType == SelectedCommandType
        && ReferenceEquals(cache.KnownVariables, _knownVariables))
      {
        return cache.Variables;
      }

      // For WriteOd and WaitFor the whole target value is treated as one possible variable name;
      // only formulas are searched for several names.
      List<string> undefined = SelectedCommandType switch
      {
        ScriptingCommandType.CalculateFormula => GetUndefinedFormulaVariables(_parameter2),
        ScriptingCommandType.WriteOd or ScriptingCommandType.WaitFor => IsUndefinedVariable(_parameter2)
          ? new List<string>(1) { _parameter2! }
          : new List<string>(),
        _ => new List<string>()
      };

      // The set is stored by reference, so the next SetKnownVariables call, which always creates a
      // new set, forces a recomputation.
      _undefinedParameter2Cache = (_parameter2, SelectedCommandType, _knownVariables, undefined);
      return undefined;
    }

    private static string FormatUndefinedVariablesWarning(IEnumerable<string> variableNames)
    {
      // Names are joined with ", " into the single placeholder of the warning text.
      return FormatRequirements(
        Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Warning_UndefinedVariables,
        string.Join(", ", variableNames));
    }

    public void LoadCommand(ScriptingCommand cmd)
    {
      // Clearing first means nothing from the previous command can be undone into the loaded one.
      _history.Clear();

      // The raised flag keeps all setter calls below out of the history.
      _isApplyingProgrammaticChange = true;
      try
      {

        // This runs DefineCommandInput, which clears every input and sets IsAllowedBitNumber and
        // IsAllowedTimeout for the new type.
        SelectedCommandType = cmd.CommandType;

        // Command types without bit targets still get the actual-value option switched off
        // explicitly.
        if (IsAllowedBitNumber)
        {
          ParameterBitNumber = string.Empty;
          ParameterBitMask = string.Empty;
          IsUsedBitMask = false;
          ParameterBitValue = false;
        }
        else
        {
          IsUsedOdActualValue = false;
        }
        if (IsAllowedTimeout)
        {
          ParameterTimeout = string.Empty;
          ParameterTimeoutFlag = string.Empty;
          IsUsedTimeoutFlag = false;
        }

        switch (SelectedCommandType)
        {
          // WaitFor arguments are laid out as OD address, comparison, target value, timeout, bit
          // target and timeout flag, in that order; missing trailing arguments leave their inputs
          // empty.
          case ScriptingCommandType.WaitFor:
            Parameter1 = cmd.Arguments.Count > 0 ? cmd.Arguments[0] : string.Empty;
            CompareItem = cmd.Arguments.Count > 1 ? cmd.Arguments[1] : string.Empty;
            Parameter2 = cmd.Arguments.Count > 2 ? cmd.Arguments[2] : string.Empty;
            // The timeout is taken as stored; any numeric conversion happens later through
            // FindOdDataType and the format assignment.
            if (cmd.Arguments.Count > 3 && IsAllowedTimeout)
              ParameterTimeout = cmd.Arguments[3];
            if (cmd.Arguments.Count > 4 && IsAllowedBitNumber)
            {
              ParseBitTargetArgument(cmd.Arguments[4]);
            }
            // A blank stored flag leaves the timeout flag switched off.
            if (cmd.Arguments.Count > 5 && IsAllowedTimeout)
            {
              ParameterTimeoutFlag = cmd.Arguments[5];
              IsUsedTimeoutFlag = !string.IsNullOrWhiteSpace(ParameterTimeoutFlag);
            }
            // An empty target value means comparing against the OD entry's actual value. Setting
            // this to false copies _backupParameter2 back into Parameter2, and the Parameter2
            // setter has just made that backup equal to the loaded non-empty value.
            IsUsedOdActualValue = string.IsNullOrEmpty(Parameter2);
            break;
          case ScriptingCommandType.Exit:
            string scope = cmd.Arguments.Count > 0 ? cmd.Arguments[0] : string.Empty;
            // A blank scope falls back to the first known scope; other text is mapped to the
            // canonical spelling when it matches one.
            ExitScope = string.IsNullOrWhiteSpace(scope) ? _exitScopeItems[0] : NormalizeExitScope(scope);
            break;
          default:
            // Other types store their first parameter, their second parameter and, for WriteOd, a
            // bit target as arguments 0, 1 and 2.
            Parameter1 = cmd.Arguments.Count > 0 ? cmd.Arguments[0] : string.Empty;
            if (cmd.Arguments.Count > 1)
              Parameter2 = cmd.Arguments[1];
            if (cmd.Arguments.Count > 2 && IsAllowedBitNumber)
            {
              ParseBitTargetArgument(cmd.Arguments[2]);
            }
            // Only WriteOd treats an empty second parameter as the actual-value option.
            if (SelectedCommandType == ScriptingCommandType.WriteOd)
            {
              IsUsedOdActualValue = string.IsNullOrEmpty(Parameter2);
            }
            break;
        }

        // The OD type is looked up only after the address arguments are in place. The stored
        // format is taken first, so the type's setter converts the numbers for the new type
        // straight into it, not into the previous command's format; the format assignment that
        // follows raises its notifications and leaves the converted numbers as they are.
        _selectedNumberFormat = cmd.Format is ScriptingFormat.Int or ScriptingFormat.UInt ? ScriptingFormat.Dec : cmd.Format;
        FindOdDataType();
        SelectedNumberFormat = _selectedNumberFormat;
        ShowBitNumberInfo();
      }
      finally
      {
        _isApplyingProgrammaticChange = false;
      }

      // Record the just loaded command as the committed state used by HasUnappliedChanges.
      _loadedSnapshot = CaptureSnapshot();

      // Raised after the flag is cleared, so the bindings observe the empty history.
      OnPropertyChanged(nameof(CanUndo));
      OnPropertyChanged(nameof(CanRedo));
    }

    private string GetBitTargetInput()
    {
      // Writes the mask when mask mode is active and the bit number otherwise, together with the
      // bit value.
      return BitTargetFormat.Format(_isUsedBitMask ? _parameterBitMask : _parameterBitNumber, _parameterBitValue);
    }

    /// <summary>
    /// Parses the stored "&lt;target&gt;:&lt;value&gt;" bit target format and updates the visible inputs.
    /// </summary>
    /// <param name="argument">The bit target argument, e.g. "0x00000002:0" or "3:1".</param>
    private bool ParseBitTargetArgument(string argument)
    {
      // An argument that cannot be split leaves every bit input unchanged and returns false.
      if (BitTargetFormat.TrySplit(argument, out string target, out bool bitValue))
      {
        if (BitTargetFormat.IsMaskToken(target))
        {
          IsUsedBitMask = true;
          ParameterBitMask = target;
        }
        else
        {
          IsUsedBitMask = false;
          ParameterBitNumber = target;
        }
        ParameterBitValue = bitValue;

        // The actual-value option is derived here only if Parameter2 has never held a non-empty
        // value.
        if (string.IsNullOrEmpty(_backupParameter2))
        {
          IsUsedOdActualValue = string.IsNullOrEmpty(_parameter2);
        }
        return true;
      }

      return false;
    }

    private void FindOdDataType()
    {
      // In any other case reset the property
      OdDataType = (ObjectEntryDataType)ushort.MaxValue;

      // Only ReadOd, WriteOd and WaitFor show a number format, so only they look up a type; for
      // the others the type stays at its reset value.
      if (IsVisibleNumberFormat)
      {
        var numbers = Array.Empty<string>();
        // Parameter1 is checked first, because it holds the address for WriteOd and WaitFor, while
        // ReadOd keeps its address in Parameter2.
        if (Parameter1 is not null && Parameter1.Contains(':'))
          numbers = Parameter1.Split(':');
        else if (Parameter2 is not null && Parameter2.Contains(':'))
          numbers = Parameter2.Split(':');

        // Both parts are read as hexadecimal, so "6040:00" gives index 0x6040 and subindex 0x00.
        // Text with more or fewer colons skips the lookup.
        if (numbers.Length == 2)
        {
          try
          {
            // Index and subindex parse or range failures land in the catch below.
            var index = Convert.ToUInt16(numbers[0], 16);
            var subIndex = Convert.ToByte(numbers[1], 16);
            OdDataType = _odService.FindDataType(index, subIndex);
          }
          catch (Exception ex)
          {
            // Any failure leaves the reset type in place and is only logged.
            Log.Warning(ex, "ScriptingCommandDefinitionViewModel.LoadCommand");
          }
        }
      }
    }

    public List<ScriptingCommandType> AvailableCommandTypes => _availableCommandTypes;

    public IReadOnlyList<string> CompareItems => _compareItems;

    public IReadOnlyList<ExitScopeOption> ExitScopeOptions => _exitScopeOptions;

    internal static string GetExitScopeDisplayText(string scope)
    {
      // Comparison ignores case; the first two known scopes get localized texts.
      if (string.Equals(scope, ScriptExecution.ExitScopes[0], StringComparison.OrdinalIgnoreCase))
      {
        return Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ExitScopeScript_Text;
      }

      if (string.Equals(scope, ScriptExecution.ExitScopes[1], StringComparison.OrdinalIgnoreCase))
      {
        return Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ExitScopeCase_Text;
      }

      // Any other scope is shown as given.
      return scope;
    }

    internal static string NormalizeExitScope(string scope)
    {
      // Matches known scopes case-insensitively after trimming and returns their canonical
      // spelling; unknown input is returned as originally passed, untrimmed.
      string trimmedScope = scope.Trim();
      return ScriptExecution.ExitScopes.FirstOrDefault(known =>
        string.Equals(known, trimmedScope, StringComparison.OrdinalIgnoreCase)) ?? scope;
    }

    public List<ScriptingFormat> NumberFormats => _numberFormats;

    public List<ObjectEntryDataType> AllDataTypes => _allDataTypes;

    public ObjectEntryDataType OdDataType
    {
      get => _odDataType;
      set
      {
        // This setter does not go through MutateWithHistory, so type changes are never undo steps
        // of their own.
        _odDataType = value;
        OnPropertyChanged(nameof(OdDataType));

        // The numbers are rewritten for the new type before the bit range is recalculated, so the
        // notifications below report both together.
        ConvertNumericArguments();
        ShowBitNumberInfo();

        // Trigger, because of conversions and changing ranges
        OnPropertyChanged(nameof(Parameter1));
        OnPropertyChanged(nameof(Parameter2));
        OnPropertyChanged(nameof(ParameterBitNumber));
        OnPropertyChanged(nameof(ParameterBitValue));
        OnPropertyChanged(nameof(IsValidParameterBitNumber));
        OnPropertyChanged(nameof(ParameterBitMask));
        OnPropertyChanged(nameof(IsValidParameterBitMask));
        OnPropertyChanged(nameof(ParameterBitMaskBinaryTooltip));
        OnPropertyChanged(nameof(ParameterTimeout));
      }
    }

    private void ShowBitNumberInfo()
    {
      // When bit targets are not allowed, _odBitLength and the range label keep their previous
      // values.
      if (IsAllowedBitNumber)
      {
        _odBitLength = 0;
        // For a 32-bit type the label becomes "[0-31]".
        byte bitLength = ValueConverter.GetDataTypeLength(_odDataType);
        if (bitLength >= 1)
        {
          _odBitLength = (sbyte)bitLength;
          LabelBitNumberRange = $"[0-{_odBitLength - 1}]";
          IsBitToggleAvailable = true;
        }
        else
        {
          // A length of 0 marks an unknown type; the bit toggle is disabled and every bit number
          // is rejected.
          LabelBitNumberRange = "(invalid)";
          IsBitToggleAvailable = false;
        }

        OnPropertyChanged(nameof(BitNumberRequirements));
        OnPropertyChanged(nameof(BitMaskRequirements));
      }
    }

    public string CompareItem
    {
      get => _compareItem;
      // A fresh GUID as key means this change shares no key with any earlier change and so cannot
      // coalesce with it.
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _compareItem = value;
        OnPropertyChanged(nameof(CompareItem));
      });
    }

    public IReadOnlyList<string> ExitScopeItems => _exitScopeItems;

    public string ExitScope
    {
      get => _exitScope;
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _exitScope = value;
        OnPropertyChanged(nameof(ExitScope));
      });
    }

    public ScriptingCommandType SelectedCommandType
    {
      get => _selectedCommandType;
      // Changing the type is one history step that also covers the reset of every input done by
      // DefineCommandInput.
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _selectedCommandType = value;
        OnPropertyChanged(nameof(SelectedCommandType));

        // Switching the option off first puts the backup into Parameter2; Reset then clears both
        // values.
        IsUsedOdActualValue = false;
        DefineCommandInput();
        OnPropertyChanged(nameof(Parameter1Requirements));
        OnPropertyChanged(nameof(Parameter2Requirements));
      });
    }

    public ScriptingFormat SelectedNumberFormat
    {
      get => _selectedNumberFormat;
      // A format switch converts the current numbers in the same history step, so undo restores
      // the previous text.
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _selectedNumberFormat = value;
        OnPropertyChanged(nameof(SelectedNumberFormat));

        // Only the backing fields change; the notifications below refresh the bound text boxes.
        ConvertNumericArguments();

        OnPropertyChanged(nameof(Parameter1));
        OnPropertyChanged(nameof(Parameter2));
        OnPropertyChanged(nameof(ParameterBitNumber));
        OnPropertyChanged(nameof(ParameterBitValue));
        OnPropertyChanged(nameof(ParameterBitMask));
        OnPropertyChanged(nameof(ParameterBitMaskBinaryTooltip));
        OnPropertyChanged(nameof(ParameterTimeout));
      });
    }

    private void ConvertNumericArguments()
    {
      // Command types without a number format leave their text untouched, because their values are
      // variables, delays or formulas.
      if (_isVisibleNumberFormat)
      {
        if (_selectedCommandType == ScriptingCommandType.WaitFor)
        {
          _parameter1 = ConvertTextBoxValue(_parameter1, _odDataType);
          _parameter2 = ConvertTextBoxValue(_parameter2, _odDataType);
          // The timeout is converted as an unsigned 32-bit value whatever the OD entry type is.
          _parameterTimeout = ConvertTextBoxValue(_parameterTimeout, ObjectEntryDataType.U32);
        }
        else
        {
          _parameter1 = ConvertTextBoxValue(_parameter1, _odDataType);
          _parameter2 = ConvertTextBoxValue(_parameter2, _odDataType);
        }
      }
    }

    private string ConvertTextBoxValue(string parameter, ObjectEntryDataType dataType)
    {
      string ret = parameter;
      // Only valid inputs can be converted, otherwise return
      if (parameter is not null && ScriptValidationHelper.Regex_NumericValue.IsMatch(parameter))
      {
        // Text with a decimal point or comma is left as it is; only numeric text without them is
        // reformatted.
        if (!ret.Contains('.') && !ret.Contains(','))
        {
          try
          {
            // Get string representation by type, e.g. short: FFFF
            string valueString = OdCommandExecutorHelper.ParseNumericValue(parameter, dataType);
            // To get the proper conversion convert the input string to int
            long valueNumber = long.Parse(valueString);
            // The decimal text from the helper is the common source for every format. REAL32
            // (and UInt) get a float literal, Hex gets a hex string, and the rest keep the
            // decimal text.
            ret = _selectedNumberFormat switch
            {
              ScriptingFormat.UInt or ScriptingFormat.REAL32 =>
                  OdCommandExecutorHelper.FormatValueAsReal32Literal(valueNumber),
              ScriptingFormat.Hex =>
                  OdCommandExecutorHelper.ConvertHexadecimalString(valueString, dataType, true),
              _ =>
                  valueString,
            };
          }
          catch (Exception ex)
          {
            // No conversion needed, e.g. empty value or unknown DataTypeOdEntry
            Log.Information(ex, "ScriptingCommandDefinition NumberFormat");
          }
        }
      }
      // On any failure the original text is returned, so an input that cannot be converted is
      // never lost.
      return ret;
    }

    /// <summary>
    /// DefineCommandInput raises the change for this derived value after setting both flags.
    /// </summary>
    public bool IsVisibleParameterTwo => IsVisibleParameterInput || IsVisibleOdInput;

    public string ParameterOneCaption
    {
      get => _parameterOneCaption;
      private set
      {
        _parameterOneCaption = value;
        OnPropertyChanged(nameof(ParameterOneCaption));
      }
    }

    public string ParameterTwoCaption
    {
      get => _parameterTwoCaption;
      private set
      {
        _parameterTwoCaption = value;
        OnPropertyChanged(nameof(ParameterTwoCaption));
      }
    }

    /// <summary>
    /// The visibility and validity setters below apply directly without history; DefineCommandInput
    /// and the parameter setters derive them.
    /// </summary>
    public bool IsVisibleParameterInput
    {
      get => _isVisibleParameterInput;
      set
      {
        _isVisibleParameterInput = value;
        OnPropertyChanged(nameof(IsVisibleParameterInput));
      }
    }

    public bool IsVisibleParameterOutput
    {
      get => _isVisibleParameterOutput;
      set
      {
        _isVisibleParameterOutput = value;
        OnPropertyChanged(nameof(IsVisibleParameterOutput));
      }
    }

    public bool IsVisibleOdInput
    {
      get => _isVisibleOdInput;
      set
      {
        _isVisibleOdInput = value;
        OnPropertyChanged(nameof(IsVisibleOdInput));
      }
    }

    public bool IsVisibleOdOutput
    {
      get => _isVisibleOdOutput;
      set
      {
        _isVisibleOdOutput = value;
        OnPropertyChanged(nameof(IsVisibleOdOutput));
      }
    }

    public bool IsValidOdInput
    {
      get => _isValidOdInput;
      set
      {
        _isValidOdInput = value;
        OnPropertyChanged(nameof(IsValidOdInput));
      }
    }

    public bool IsValidOdOutput
    {
      get => _isValidOdOutput;
      set
      {
        _isValidOdOutput = value;
        OnPropertyChanged(nameof(IsValidOdOutput));
      }
    }

    public bool IsVisibleComparison
    {
      get => _isVisibleComparison;
      set
      {
        _isVisibleComparison = value;
        OnPropertyChanged(nameof(IsVisibleComparison));
      }
    }

    public bool IsVisibleExitScope
    {
      get => _isVisibleExitScope;
      set
      {
        _isVisibleExitScope = value;
        OnPropertyChanged(nameof(IsVisibleExitScope));
      }
    }

    public bool IsAllowedTimeout
    {
      get => _isAllowedTimeout;
      set
      {
        _isAllowedTimeout = value;
        OnPropertyChanged(nameof(IsAllowedTimeout));
      }
    }

    public string ParameterTimeoutFlag
    {
      get => _parameterTimeoutFlag;
      // Keyed by name, so consecutive keystrokes in the flag box coalesce into one history step.
      set => MutateWithHistory(nameof(ParameterTimeoutFlag), () =>
      {
        _parameterTimeoutFlag = value;
        OnPropertyChanged(nameof(ParameterTimeoutFlag));
        OnPropertyChanged(nameof(IsValidParameterTimeoutFlag));
      });
    }

    public bool IsUsedTimeoutFlag
    {
      get => _isUsedTimeoutFlag;
      // Toggling the flag is always a separate step.
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _isUsedTimeoutFlag = value;
        OnPropertyChanged(nameof(IsUsedTimeoutFlag));
        OnPropertyChanged(nameof(IsValidParameterTimeoutFlag));
      });
    }

    /// <summary>
    /// When the flag is off, nothing is saved even if text remains in the box.
    /// </summary>
    public string TimeoutFlagToSave => _isUsedTimeoutFlag ? (_parameterTimeoutFlag ?? string.Empty).Trim() : string.Empty;

    /// <summary>
    /// A flag is required only for WaitFor with the flag switched on, and it must then be a single
    /// variable name after trimming.
    /// </summary>
    public bool IsValidParameterTimeoutFlag =>
      SelectedCommandType != ScriptingCommandType.WaitFor || !_isUsedTimeoutFlag
      || (!string.IsNullOrWhiteSpace(_parameterTimeoutFlag)
        && ScriptValidationHelper.IsVariable(_parameterTimeoutFlag.Trim()));

    public bool IsUsedOdActualValue
    {
      get => _isUsedOdActualValue;
      // Ticking the option empties Parameter2, and the Parameter2 setter keeps the backup on empty
      // input. With a target of "100", ticking gives "" and unticking restores "100".
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _isUsedOdActualValue = value;
        OnPropertyChanged(nameof(IsUsedOdActualValue));
        if (!_isUsedOdActualValue)
        {
          Parameter2 = _backupParameter2;
        }
        else
        {
          Parameter2 = string.Empty;
        }
        // The bit range is recomputed because the actual-value option shares the WriteOd and
        // WaitFor input area.
        ShowBitNumberInfo();
      });
    }

    public bool IsAllowedBitNumber
    {
      get => _isAllowedBitNumber;
      set
      {
        _isAllowedBitNumber = value;
        OnPropertyChanged(nameof(IsAllowedBitNumber));
      }
    }

    public bool IsBitToggleAvailable
    {
      get => _isBitToggleAvailable;
      set
      {
        _isBitToggleAvailable = value;
        OnPropertyChanged(nameof(IsBitToggleAvailable));
      }
    }

    public bool IsUsedBitMask
    {
      get => _isUsedBitMask;
      // Enabling mask mode sets the bit value to true; disabling it keeps the current value.
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _isUsedBitMask = value;
        if (_isUsedBitMask)
        {
          // A bit mask always describes a positive assignment.
          ParameterBitValue = true;
        }
        OnPropertyChanged(nameof(IsUsedBitMask));
        // Both validators depend on the mode, so both are refreshed.
        OnPropertyChanged(nameof(IsValidParameterBitNumber));
        OnPropertyChanged(nameof(IsValidParameterBitMask));
        OnPropertyChanged(nameof(ParameterBitMaskBinaryTooltip));
      });
    }

    public bool IsVisibleNumberFormat
    {
      get => _isVisibleNumberFormat;
      set
      {
        _isVisibleNumberFormat = value;
        OnPropertyChanged(nameof(IsVisibleNumberFormat));
      }
    }

    public string Parameter1
    {
      get => _parameter1;
      // Keyed by name, so a run of keystrokes becomes one undo step.
      set => MutateWithHistory(nameof(Parameter1), () =>
      {
        // Trimming means " 6040:00 " is stored as "6040:00"; null becomes an empty string.
        _parameter1 = value != null ? value.Trim() : string.Empty;
        OnPropertyChanged(nameof(Parameter1));

        // Address validation applies only where Parameter1 is an OD address, that is WriteOd and
        // WaitFor.
        if (IsVisibleOdOutput && _parameter1 != null)
        {
          IsValidOdOutput = ScriptValidationHelper.Regex_OdAddress.IsMatch(_parameter1);
        }

        OnPropertyChanged(nameof(IsValidParameter1));

        // A valid address triggers a type lookup and a conversion of the target value and timeout
        // into the format and type that fit.
        if (IsVisibleOdOutput && IsValidOdOutput)
        {
          FindOdDataType();
          ConvertNumericArguments();
          // Trigger, because of conversions
          OnPropertyChanged(nameof(Parameter1));
          OnPropertyChanged(nameof(Parameter2));
          OnPropertyChanged(nameof(ParameterTimeout));
        }
      });
    }

    public bool IsValidParameter1
    {
      get
      {
        // Each command type has its own rule; any type not listed is invalid.
        switch (SelectedCommandType)
        {
          case ScriptingCommandType.ReadOd:
            if (ScriptValidationHelper.Regex_ExactVariableName.IsMatch(_parameter1))
              return true;
            break;
          case ScriptingCommandType.WriteOd:
            if (IsValidOdOutput)
              return true;
            break;
          case ScriptingCommandType.CalculateFormula:
            if (ScriptValidationHelper.Regex_ExactVariableName.IsMatch(_parameter1))
              return true;
            break;
          case ScriptingCommandType.Sleep:
            if (IsValidMilliseconds(_parameter1, 1))
              return true;
            break;
          case ScriptingCommandType.WaitFor:
            if (IsValidOdOutput)
              return true;
            break;
          // Exit has no first parameter, so it is always valid.
          case ScriptingCommandType.Exit:
            return true;
        }
        return false;
      }
    }

    public string Parameter2
    {
      get => _parameter2;
      // Trimmed and keyed by name like Parameter1.
      set => MutateWithHistory(nameof(Parameter2), () =>
      {
        _parameter2 = value != null ? value.Trim() : string.Empty;

        OnPropertyChanged(nameof(Parameter2));

        // Only non-empty values become the backup, so emptying the box keeps the last real value
        // for the actual-value option.
        if (!string.IsNullOrEmpty(_parameter2))
          _backupParameter2 = _parameter2;


        // Only ReadOd shows an OD input, so only there is Parameter2 checked as an address.
        if (IsVisibleOdInput && _parameter2 != null)
        {
          IsValidOdInput = ScriptValidationHelper.Regex_OdAddress.IsMatch(_parameter2);
        }

        OnPropertyChanged(nameof(IsValidParameter2));

        // A valid ReadOd address looks up the type and converts numbers, as Parameter1 does for
        // output addresses.
        if (IsVisibleOdInput && IsValidOdInput)
        {
          FindOdDataType();
          ConvertNumericArguments();
          // Trigger, because of conversions
          OnPropertyChanged(nameof(Parameter1));
          OnPropertyChanged(nameof(Parameter2));
          OnPropertyChanged(nameof(ParameterTimeout));
        }
      });
    }

    public bool IsValidParameter2
    {
      get
      {
        // An empty target is valid for WriteOd and WaitFor, where it means using the OD entry's
        // actual value.
        if (string.IsNullOrEmpty(_parameter2))
        {
          if ((SelectedCommandType == ScriptingCommandType.WriteOd) || (SelectedCommandType == ScriptingCommandType.WaitFor))
            return true;
        }

        switch (SelectedCommandType)
        {
          case ScriptingCommandType.ReadOd:
            if (IsValidOdInput)
              return true;
            break;
          case ScriptingCommandType.WriteOd:
            if (IsNumericOrVariable(_parameter2))
              return true;
            break;
          // A formula must be non-blank and pass the syntax check; undefined variables only
          // produce a warning.
          case ScriptingCommandType.CalculateFormula:
            if (!string.IsNullOrWhiteSpace(_parameter2) && ScriptValidationHelper.TryValidateFormulaSyntax(_parameter2, out _))
              return true;
            break;
          case ScriptingCommandType.Sleep:
            // Sleep has no second parameter.
            return true;
          case ScriptingCommandType.WaitFor:
            if (IsNumericOrVariable(_parameter2))
              return true;
            break;
          case ScriptingCommandType.Exit:
            return true;
        }
        return false;
      }
    }

    public string ParameterBitNumber
    {
      get => _parameterBitNumber;
      // No trimming here, unlike Parameter1 and Parameter2.
      set => MutateWithHistory(nameof(ParameterBitNumber), () =>
      {
        _parameterBitNumber = value;
        OnPropertyChanged(nameof(ParameterBitNumber));
        OnPropertyChanged(nameof(IsValidParameterBitNumber));
      });
    }

    public bool IsValidParameterBitNumber
    {
      get
      {
        // Bit number or variable name
        switch (SelectedCommandType)
        {
          case ScriptingCommandType.WriteOd:
          case ScriptingCommandType.WaitFor:
            // In mask mode the number is ignored, and an empty number means no bit target.
            if (IsUsedBitMask || string.IsNullOrEmpty(_parameterBitNumber))
              return true;
            else
            {
              // A value that fits an sbyte must lie in 0 to _odBitLength − 1; with a 16-bit type
              // "15" passes and "16" fails. Text that is not a number must be a variable name, so
              // "200" fails both checks.
              if (sbyte.TryParse(_parameterBitNumber, out sbyte bitNumber))
              {
                return bitNumber >= 0 && bitNumber < _odBitLength;
              }
              return ScriptValidationHelper.Regex_ExactVariableName.IsMatch(_parameterBitNumber);
            }
        }
        return true;
      }
    }

    public string ParameterBitMask
    {
      get => _parameterBitMask;
      set => MutateWithHistory(nameof(ParameterBitMask), () =>
      {
        _parameterBitMask = value;
        OnPropertyChanged(nameof(ParameterBitMask));
        OnPropertyChanged(nameof(IsValidParameterBitMask));
        OnPropertyChanged(nameof(ParameterBitMaskBinaryTooltip));
      });
    }

    public bool IsValidParameterBitMask
    {
      get
      {
        // Hexadecimal mask value or variable name
        switch (SelectedCommandType)
        {
          case ScriptingCommandType.WriteOd:
          case ScriptingCommandType.WaitFor:
            // Only non-empty text in mask mode is checked; there is no separate variable-name
            // branch, so only text that TryParseMaskValue accepts passes.
            if (!IsUsedBitMask || string.IsNullOrEmpty(_parameterBitMask))
              return true;
            else
            {
              // Check that the bit mask fits into the bit range of the data type.
              if (!TryParseMaskValue(_parameterBitMask, out ulong maskValue))
              {
                return false;
              }

              // With an 8-bit type the limit is 0xFF, so "0x1FF" is rejected; with no known type
              // the limit is 0 and only a zero mask passes.
              ulong maxValue = GetMaxMaskValue(_odBitLength);
              return maskValue <= maxValue;
            }
        }
        return true;
      }
    }

    public string ParameterBitMaskBinaryTooltip
    {
      get
      {
        // Text that does not parse as a mask gives no tooltip.
        if (!TryParseMaskValue(_parameterBitMask, out ulong maskValue))
        {
          return string.Empty;
        }

        // Grouped into pairs with a separator per byte, e.g. 0x500F gives "01 01 00 00|00 00 11 11".
        int bitLength = _odBitLength > 0 ? _odBitLength : 32;
        // Without a known type the digits are padded to 32. Padding never truncates, so a mask
        // wider than the type shows all of its digits.
        string binary = Convert.ToString((long)maskValue, 2).PadLeft(bitLength, '0');
        return FormatBinaryGrouped(binary);
      }
    }

    /// <summary>
    /// Parses a bit mask token "0x&lt;hex&gt;".
    /// </summary>
    private static bool TryParseMaskValue(string maskToken, out ulong maskValue)
    {
      maskValue = 0;
      // The hex digits are read after the first two characters, the prefix that IsMaskToken
      // accepted.
      return BitTargetFormat.IsMaskToken(maskToken)
        && ulong.TryParse(maskToken[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out maskValue);
    }

    private static string FormatBinaryGrouped(string binary)
    {
      var builder = new StringBuilder(binary.Length + binary.Length / 2);
      // Bits are emitted in pairs. For 8 digits "00000101" the result is "00 00 01 01"; the bar
      // appears only once a further byte follows.
      for (int i = 0; i < binary.Length; i += 2)
      {
        if (i > 0)
        {
          // A multiple of 8 digits marks a byte boundary, where a bar is used instead of a space.
          builder.Append(i % 8 == 0 ? '|' : ' ');
        }
        // An odd-length string ends with a single digit.
        builder.Append(binary, i, Math.Min(2, binary.Length - i));
      }
      return builder.ToString();
    }

    public string LabelBitNumberRange
    {
      get => _labelBitNumberRange;
      private set
      {
        _labelBitNumberRange = value;
        OnPropertyChanged(nameof(LabelBitNumberRange));
      }
    }

    public bool ParameterBitValue
    {
      get => _parameterBitValue;
      // Each toggle is its own step; IsUsedBitMask may also set this value inside its own step.
      set => MutateWithHistory(Guid.NewGuid().ToString(), () =>
      {
        _parameterBitValue = value;
        OnPropertyChanged(nameof(ParameterBitValue));
      });
    }

    /// <summary>
    /// The bit target value as stored, either "&lt;number&gt;:&lt;0|1&gt;" or "0x&lt;mask&gt;:&lt;0|1&gt;",
    /// empty if the target is unused.
    /// </summary>
    public string ParameterBitTarget => GetBitTargetInput();

    public string ParameterTimeout
    {
      get => _parameterTimeout;
      // Keyed by name so typing coalesces; the text is not trimmed.
      set => MutateWithHistory(nameof(ParameterTimeout), () =>
      {
        _parameterTimeout = value;
        OnPropertyChanged(nameof(ParameterTimeout));
        OnPropertyChanged(nameof(IsValidParameterTimeout));
      });
    }

    public bool IsValidParameterTimeout
    {
      get
      {
        // Integer or variable
        if (SelectedCommandType == ScriptingCommandType.WaitFor)
        {
          // An empty timeout is allowed for WaitFor; other command types always pass.
          if (string.IsNullOrEmpty(_parameterTimeout))
            return true;
        }
        else
        {
          return true;
        }

        // A non-empty timeout must be a variable name or a millisecond value of at least 0.
        return IsValidMilliseconds(_parameterTimeout, 0);
      }
    }

    /// <summary>
    /// Gets variable references in an equation that are not currently defined (warning only).
    /// </summary>
    private List<string> GetUndefinedFormulaVariables(string formula)
    {
      // With no variable list or an empty formula there is nothing to report.
      if (_knownVariables == null || string.IsNullOrEmpty(formula))
      {
        return new List<string>();
      }

      try
      {
        // Each regex match is taken as a variable reference; unknown names are reported once each,
        // case-sensitively, in their order of first appearance.
        return ScriptValidationHelper.Regex_VariableName.Matches(formula)
          .Select(match => match.Value)
          .Where(name => !_knownVariables.Contains(name))
          .Distinct(StringComparer.Ordinal)
          .ToList();
      }
      catch (RegexMatchTimeoutException ex)
      {
        // A tokenizer timeout suppresses the warning rather than failing the binding.
        Log.Warning(ex, "Tokenizing the scripting formula timed out");
        return new List<string>();
      }
    }

    public ICommand SelectOdReadAddressCommand => new RelayCommand(SelectOdReadAddress);

    private void SelectOdReadAddress()
    {
      // A cancelled or empty selection sets Parameter2 to an empty string.
      Parameter2 = ChooseTriggerODEntry()?.ToString() ?? string.Empty;
    }

    public ICommand CancelCommand => new RelayCommand(OnCancel);

    /// <summary>
    /// The predicate reads IsValidCommand, and the override of OnPropertyChanged re-queries it
    /// after every change.
    /// </summary>
    public ICommand ApplyCommand => _applyCommand
      ??= new RelayCommand(OnApply, () => IsValidCommand);

    public ICommand SelectOdWriteAddressCommand => new RelayCommand(SelectOdWriteAddress);

    private void SelectOdWriteAddress()
    {
      // Same as the read variant, but it fills Parameter1, the address for WriteOd and WaitFor.
      Parameter1 = ChooseTriggerODEntry()?.ToString() ?? string.Empty;
    }

    private void DefineCommandInput()
    {
      // Each command type starts from cleared inputs; within a recorded type change these clears
      // belong to the same history step.
      Reset();

      switch (SelectedCommandType)
      {
        // ReadOd writes into a variable (Parameter1) and reads from an OD address (Parameter2).
        case ScriptingCommandType.ReadOd:
          IsVisibleParameterOutput = true;
          IsVisibleOdInput = true;
          IsVisibleNumberFormat = true;
          ParameterOneCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_Definition;
          ParameterTwoCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_OdAddress;
          break;
        // WriteOd takes an OD address in Parameter1, a target value in Parameter2 and optionally a
        // bit target.
        case ScriptingCommandType.WriteOd:
          IsVisibleParameterInput = true;
          IsVisibleOdOutput = true;
          IsAllowedBitNumber = true;
          IsVisibleNumberFormat = true;
          ParameterOneCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_OdAddress;
          ParameterTwoCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_TargetValue;
          break;
        case ScriptingCommandType.CalculateFormula:
          IsVisibleParameterOutput = true;
          IsVisibleParameterInput = true;
          IsVisibleNumberFormat = false;
          ParameterOneCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_Variable;
          ParameterTwoCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_Equation;
          break;
        case ScriptingCommandType.Sleep:
          IsVisibleParameterOutput = true;
          IsVisibleNumberFormat = false;
          ParameterOneCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_DelayMs;
          ParameterTwoCaption = string.Empty;
          break;
        // WaitFor combines the OD address, comparison, target, bit target and timeout inputs.
        case ScriptingCommandType.WaitFor:
          IsVisibleOdOutput = true;
          IsAllowedBitNumber = true;
          IsVisibleComparison = true;
          IsAllowedTimeout = true;
          IsVisibleParameterInput = true;
          IsVisibleNumberFormat = true;
          ParameterOneCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_OdAddress;
          ParameterTwoCaption = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_ParameterCaption_TargetValue;
          break;
        // Exit uses only the scope selector and has no parameter captions.
        case ScriptingCommandType.Exit:
          IsVisibleExitScope = true;
          ParameterOneCaption = string.Empty;
          ParameterTwoCaption = string.Empty;
          break;
        // Any other type keeps all inputs hidden after Reset.
        default:
          break;
      }

      // Trigger UI to show the correct input and display them
      OnPropertyChanged(nameof(IsVisibleParameterTwo));
    }

    private void Reset()
    {
      // The flags are cleared before the parameters, so the Parameter1 and Parameter2 setters
      // below skip address validation and type lookup.
      IsVisibleParameterInput = false;
      IsVisibleParameterOutput = false;
      IsVisibleOdInput = false;
      IsVisibleOdOutput = false;
      IsVisibleComparison = false;
      IsVisibleExitScope = false;
      IsAllowedTimeout = false;
      IsAllowedBitNumber = false;
      IsVisibleNumberFormat = false;

      // The defaults are the first comparison and the first scope, or empty when no items exist.
      CompareItem = _compareItems.Count > 0 ? _compareItems[0] : string.Empty;
      ExitScope = _exitScopeItems.Count > 0 ? _exitScopeItems[0] : string.Empty;
      Parameter1 = string.Empty;
      Parameter2 = string.Empty;
      // Cleared explicitly, because setting Parameter2 to empty never touches the backup.
      _backupParameter2 = string.Empty;

      // Validity is reset after the parameters, so a value computed during the clearing cannot
      // remain.
      IsValidOdInput = false;
      IsValidOdOutput = false;

      ParameterBitNumber = string.Empty;
      ParameterBitMask = string.Empty;
      IsUsedBitMask = false;
      ParameterBitValue = false;
      ParameterTimeout = string.Empty;
      ParameterTimeoutFlag = string.Empty;
      IsUsedTimeoutFlag = false;
    }

    private ODAddress? ChooseTriggerODEntry()
    {
      // The wizard opens on page 1 with no parameter type filter.
      var wizard = IocHandler.Instance.ServiceProvider.GetRequiredService<ParametersWizardViewModel>();
      wizard.ActivePage = 1;
      wizard.ParameterType = SimpleParametersTypeEnumerator.None;

      var dlgRes = _dialogService.ShowDialog(wizard);

      // Only a confirmed dialog with at least one entry yields an address; every other outcome
      // returns null.
      if (dlgRes.HasValue && dlgRes.Value)
      {
        // Only the first selected entry is used when several are chosen.
        if (wizard.DataEntryCollection?.Count > 0)
        {
          // Set the selected entries
          var entry = wizard.DataEntryCollection[0] as IObjectDictionaryElement;

          // Find data type to use for format in ObjectDictionaryEntry list
          OdDataType = _odService.FindDataType(entry.Index, entry.SubIndex);

          // The OD type was set above outside any history step; the caller's parameter assignment
          // then validates the address and looks the type up again.
          return new ODAddress(entry.Index, entry.SubIndex);
        }
      }

      return null;
    }

    public event EventHandler? Cancel;

    private void OnCancel()
    {
      // Leaving the dialog discards undo/redo history and unapplied changes.
      _history.Clear();
      // Field values are not reverted here; only the history is dropped.
      OnPropertyChanged(nameof(CanUndo));
      OnPropertyChanged(nameof(CanRedo));

      // The host receives Cancel and decides what happens to the dialog.
      Cancel?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Apply;

    private void OnApply()
    {
      // The checks below run in the order first parameter, second parameter, bit number, bit mask,
      // timeout flag, timeout. The first failure shows its message and returns without raising
      // Apply.
      string title = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_UnableToSave_Title;

      // Check if all inputs are valid
      if (!IsValidParameter1)
      {
        // The message names the failing input by its current caption.
        string message = string.Format(
          Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_InvalidParameter_Format,
          ParameterOneCaption);
        _dialogMessageService.ShowInfo(message, title);
        return;
      }

      if (!IsValidParameter2)
      {
        string message = string.Format(
          Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_InvalidParameter_Format,
          ParameterTwoCaption);
        _dialogMessageService.ShowInfo(message, title);
        return;
      }

      // Bit number and bit mask failures use fixed messages without a caption.
      if (!IsValidParameterBitNumber)
      {
        string message = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_InvalidBitNumber_Message;
        _dialogMessageService.ShowInfo(message, title);
        return;
      }

      if (!IsValidParameterBitMask)
      {
        string message = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_InvalidBitMask_Message;
        _dialogMessageService.ShowInfo(message, title);
        return;
      }

      // The timeout flag is checked only here; IsValidCommand does not include it.
      if (!IsValidParameterTimeoutFlag)
      {
        string message = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_InvalidTimeoutFlag_Message;
        _dialogMessageService.ShowInfo(message, title);
        return;
      }

      if (!IsValidParameterTimeout)
      {
        string message = Properties.Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_InvalidTimeout_Message;
        _dialogMessageService.ShowInfo(message, title);
        return;
      }

      // Applying the command clears the undo/redo history; the current state is now the committed one.
      _history.Clear();
      // The applied state becomes the new baseline, so HasUnappliedChanges turns false until the
      // next edit.
      _loadedSnapshot = CaptureSnapshot();
      OnPropertyChanged(nameof(CanUndo));
      OnPropertyChanged(nameof(CanRedo));

      // Raised last, after the history and baseline are updated, so handlers see a committed
      // state.
      Apply?.Invoke(this, EventArgs.Empty);
    }
  }
}
