/*
 * Runs the guided-setup step that assigns a motor to each controller delivered by a
 * MotorSelectionMessage, one controller at a time. Three collections keyed by controller
 * InstanceId hold the controller order, the chosen motor and the motor kind, so going back to a
 * controller restores its earlier choice. Changing the index selects a controller and rebuilds its
 * checked motor and kind. After each change, UpdateIsNextEnabled recomputes the navigation flags.
 * FinishMotorSelection sends the collected result, and a reset message empties all state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.epim;
using lanbenia.pnds.viewmodel.application.startup.guided;
using System;
using System.Collections.Generic;
using System.Linq;
using lanbenia.pnds.viewmodel.Properties;

namespace lanbenia.pnds.viewmodel.application.startup.guided
{
    /// <summary>
    /// ViewModel für das 1st-PDC-Guided-Setup „Motoren“-Schritt
    /// </summary>
    public partial class MotorSelectionViewModel : DeviceSearchViewModelBase, IRecipient<MotorSelectionMessage>
    {
        private List<ObservableDeviceInfo> _controllers = [];
        /// <summary>
        /// Holds the chosen motor per controller InstanceId. Entries stay when the user moves to
        /// another controller and are read back by RestoreMotorSelection.
        /// </summary>
        private Dictionary<Guid, ObservableDeviceInfo> _selectedMotors = [];
        /// <summary>
        /// Holds the motor kind per controller. A controller with no entry counts as LanbeniaMotor
        /// (see MotorKindFor).
        /// </summary>
        private Dictionary<Guid, MotorSelectionKind> _motorSelectionKindByController = [];
        private static readonly string InitialSearchEmptyMessage = Resources.MotorSelectionViewModel_InitialSearchEmptyMessage;

        [ObservableProperty]
        private ObservableDeviceInfo _selectedController;
        [ObservableProperty]
        private int _selectedControllerIndex = -1;
        [ObservableProperty]
        private MotorSelectionKind _selectedMotorKind;
        [ObservableProperty]
        private ObservableDeviceInfo _selectedMotor;
        [ObservableProperty]
        private string _stepLabel = Resources.MotorSelectionViewModel_StepLabelDefault;
        [ObservableProperty]
        private string _selectionSummaryText = string.Empty;
        [ObservableProperty]
        private bool _isNextEnabled;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="MotorSelectionViewModel"/>-Klasse.
        /// </summary>
        /// <param name="epimDeviceQueryService">Service zur Abfrage verfügbarer EPIM-Geräte.</param>
        public MotorSelectionViewModel(EpimDeviceQueryService epimDeviceQueryService) : base(epimDeviceQueryService)
        {
            SearchEmptyMessage = InitialSearchEmptyMessage;
        }

        /// <summary>
        /// Static because it touches no instance state. It only announces on the default
        /// weak-reference messenger that the step has loaded.
        /// </summary>
        [RelayCommand]
        private static void Loaded()
        {
            WeakReferenceMessenger.Default.Send(new MotorSelectionLoadedMessage());
        }

        void IRecipient<MotorSelectionMessage>.Receive(MotorSelectionMessage message)
        {
            GenerateItems(message.Controllers);
        }

        private void GenerateItems(List<ObservableDeviceInfo> controllers)
        {
            // An empty list is ignored, so the previous controllers and selections stay in place.
            if (controllers.Count == 0)
            {
                return;
            }

            _controllers = controllers;
            _selectedMotors = [];
            SelectedControllerIndex = 0;
            // The index setter raises its change handler only when the value changes. If the index
            // was already 0, no handler runs, so the first controller is selected explicitly here.
            SelectedController = _controllers[0];
            SelectController(SelectedController);
            UpdateStepLabel();
        }

        public bool IsSelectedControllerTypeUnknown => SelectedController?.IsDeviceTypeUnknown ?? false;

        private void UpdateStepLabel()
        {
            // Example: index 1 with 3 controllers passes 2 and 3 to the position format.
            StepLabel = _controllers.Count > 0
                ? string.Format(Resources.MotorSelectionViewModel_StepLabelWithPosition, SelectedControllerIndex + 1, _controllers.Count)
                : Resources.MotorSelectionViewModel_StepLabelDefault;
        }

        partial void OnSelectedControllerChanged(ObservableDeviceInfo value)
        {
            OnPropertyChanged(nameof(IsSelectedControllerTypeUnknown));
        }

        partial void OnSelectedControllerIndexChanged(int value)
        {
            // The reset sets the index to -1, and this guard skips the controller lookup in that
            // case, leaving only the label update.
            if (value >= 0 && value < _controllers.Count)
            {
                SelectedController = _controllers[value];
                SelectController(SelectedController);
            }

            UpdateStepLabel();
        }

        partial void OnSelectedMotorChanged(ObservableDeviceInfo value)
        {
            UpdateIsNextEnabled();
        }

        private void SelectController(ObservableDeviceInfo controller)
        {
            RestoreMotorSelection(controller);
            SelectedMotorKind = MotorKindFor(controller);
            UpdateIsNextEnabled();
        }

        /// <summary>
        /// Motors are matched by Name rather than by reference, because the current search list can
        /// hold different instances than the stored motor.
        /// </summary>
        private void RestoreMotorSelection(ObservableDeviceInfo controller)
        {
            _selectedMotors.TryGetValue(controller.InstanceId, out var motor);
            var devices = SearchDevices;
            var matchingSearchDevice = motor == null
                ? null
                : devices.FirstOrDefault(device => device.Name == motor.Name);

            foreach (var device in devices)
            {
                // Unchecks every device except the match, so at most one search entry is checked.
                device.IsChecked = matchingSearchDevice != null && device == matchingSearchDevice;
            }

            // A stored motor missing from the current search results is prepended in the checked
            // state. Example: a stored motor that is absent from a list of 3 gives a list of 4
            // with it first.
            if (motor != null && matchingSearchDevice == null)
            {
                motor.IsChecked = true;
                SearchDevices = [motor, .. devices];
                matchingSearchDevice = motor;
            }

            if (matchingSearchDevice != null)
            {
                // Stores the search-list instance, so later selections refer to the object that is
                // actually shown.
                _selectedMotors[controller.InstanceId] = matchingSearchDevice;
            }

            SelectedMotor = matchingSearchDevice;
        }

        private MotorSelectionKind MotorKindFor(ObservableDeviceInfo controller)
        {
            return _motorSelectionKindByController.TryGetValue(controller.InstanceId, out var kind)
                ? kind
                : MotorSelectionKind.LanbeniaMotor;
        }

        protected override void OnNavigationEnabledChanged(bool value)
        {
            UpdateIsNextEnabled();
        }

        [RelayCommand]
        private void SelectMotorKind(MotorSelectionKind kind)
        {
            SelectedMotorKind = kind;
            // Requires a selected controller, because InstanceId is read from it directly. A motor
            // stored for the third-party kind stays in the dictionary, but FinishMotorSelection
            // ignores it.
            _motorSelectionKindByController[SelectedController.InstanceId] = kind;
            if (kind == MotorSelectionKind.LanbeniaMotor)
            {
                RestoreMotorSelection(SelectedController);
            }

            UpdateIsNextEnabled();
        }

        /// <summary>
        /// Example: with 4 controllers at index 1, 2 controllers remain. An index of -1 gives 0.
        /// </summary>
        public int RemainingControllerCount => SelectedControllerIndex < 0
            ? 0
            : Math.Max(0, _controllers.Count - SelectedControllerIndex - 1);

        public bool CanApplyMotorToRemainingControllers => SelectedMotorKind == MotorSelectionKind.LanbeniaMotor
            && SelectedMotor != null
            && RemainingControllerCount > 0;

        public string ApplyToRemainingText => string.Format(Resources.MotorSelectionViewModel_ApplyToRemainingFormat, RemainingControllerCount);

        [RelayCommand(CanExecute = nameof(CanApplyMotorToRemainingControllers))]
        private void ApplyMotorToRemainingControllers()
        {
            // Copies the same motor instance to every later controller and overwrites their
            // earlier motor and kind. It then finishes at once, so the remaining steps are
            // skipped.
            for (var index = SelectedControllerIndex + 1; index < _controllers.Count; index++)
            {
                var instanceId = _controllers[index].InstanceId;
                _selectedMotors[instanceId] = SelectedMotor!;
                _motorSelectionKindByController[instanceId] = MotorSelectionKind.LanbeniaMotor;
            }

            FinishMotorSelection();
        }

        private void UpdateIsNextEnabled()
        {
            // These computed properties have no backing field, so their change notifications are
            // raised by hand. The command then re-queries CanExecute.
            OnPropertyChanged(nameof(RemainingControllerCount));
            OnPropertyChanged(nameof(ApplyToRemainingText));
            OnPropertyChanged(nameof(CanApplyMotorToRemainingControllers));
            ApplyMotorToRemainingControllersCommand.NotifyCanExecuteChanged();
            // Next is enabled only when navigation is enabled and, for the Lanbenia kind, a motor
            // has been chosen.
            IsNextEnabled = IsNavigationEnabled
                && (SelectedMotorKind != MotorSelectionKind.LanbeniaMotor || SelectedMotor != null);
            // Example: 5 search devices with 1 checked formats as 1 of 5. An empty list gives an
            // empty summary.
            SelectionSummaryText = SearchDevices.Count == 0
                ? string.Empty
                : string.Format(
                    Resources.GuidedSetup_Common_SelectionSummaryFormat,
                    SearchDevices.Count(x => x.IsChecked),
                    SearchDevices.Count);
        }

        protected override bool ShouldIncludeDevice(ObservableDeviceInfo device)
        {
            // Only devices whose category is exactly "Motor" are admitted into the search list.
            return device.DeviceCategory == "Motor";
        }

        [RelayCommand]
        private void DeviceSelectClickMotor(ObservableDeviceInfo deviceInfo)
        {
            // Unchecking all devices first keeps the selection single.
            foreach (var searchDevice in SearchDevices)
            {
                searchDevice.IsChecked = false;
            }

            deviceInfo.IsChecked = true;
            SelectedMotor = deviceInfo;
            _selectedMotors[SelectedController.InstanceId] = deviceInfo;
        }

        [RelayCommand]
        private void PreviousDeviceButtonClick()
        {
            // Stepping the index runs OnSelectedControllerIndexChanged, which selects the
            // controller and restores its choice. At the first controller, the step asks to
            // navigate back instead.
            if (SelectedControllerIndex > 0)
            {
                SelectedControllerIndex--;
                return;
            }
            
            WeakReferenceMessenger.Default.Send(new MotorSelectionBackNavigationMessage());
        }

        [RelayCommand]
        private void NextDeviceButtonClick()
        {
            // At the last controller, Next completes the step instead of advancing.
            if (SelectedControllerIndex < _controllers.Count - 1)
            {
                SelectedControllerIndex++;
                return;
            }

            FinishMotorSelection();
        }

        private void FinishMotorSelection()
        {
            // Takes only controllers of the Lanbenia kind that have a stored motor. A Lanbenia
            // controller without a motor appears in neither the dictionary nor the third-party
            // list.
            var selectedMotorsByInstanceId = _controllers
                .Where(controller => MotorKindFor(controller) == MotorSelectionKind.LanbeniaMotor
                    && _selectedMotors.ContainsKey(controller.InstanceId))
                .ToDictionary(controller => controller.InstanceId, controller => _selectedMotors[controller.InstanceId]);

            List<Guid> thirdPartyControllerInstanceIds = _controllers
                .Where(controller => MotorKindFor(controller) == MotorSelectionKind.ThirdPartyMotor)
                .Select(controller => controller.InstanceId)
                .ToList();

            WeakReferenceMessenger.Default.Send(new MotorSelectionNextNavigationMessage(selectedMotorsByInstanceId, thirdPartyControllerInstanceIds));
        }

        public override void Receive(GuidedStartupResetMessage message)
        {
            // The base reset runs first, then this step's own state is cleared.
            base.Receive(message);
            _controllers = [];
            _selectedMotors = [];
            _motorSelectionKindByController = [];
            // The index is reset while the controller list is already empty. The change handler
            // therefore skips the lookup and restores the default step label.
            SelectedControllerIndex = -1;
            SelectedController = null!;
            SelectedMotor = null;
            SearchEmptyMessage = InitialSearchEmptyMessage;
            SelectedMotorKind = MotorSelectionKind.LanbeniaMotor;
            // Refreshes the derived properties and flags from the cleared state.
            UpdateIsNextEnabled();
        }
    }
}
