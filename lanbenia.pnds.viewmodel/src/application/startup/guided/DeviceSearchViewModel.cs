/*
 * Runs the guided device search step. Results live in SearchDevices, and ShouldIncludeDevice keeps
 * out the Motor category. The user's picks are kept in SelectedDevices and matched to results by
 * Name, with quantities held between 1 and MaxQuantity. Each selection change recomputes whether
 * Next is enabled and the checked-of-total summary. Next expands the picks into per-instance
 * clones and publishes them through the weak-reference messenger, and Back sends an empty message.
 * A reset message clears the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.epim;
using lanbenia.pnds.viewmodel.Properties;

namespace lanbenia.pnds.viewmodel.application.startup.guided
{
    public partial class DeviceSearchViewModel : DeviceSearchViewModelBase
    {
        /// <summary>
        /// Upper bound of the quantity clamp in ChangeQuantity. The lower bound is 1.
        /// </summary>
        public const int MaxQuantity = 9;
        private static readonly string InitialSearchEmptyMessage = Resources.DeviceSearchViewModel_InitialSearchEmptyMessage;

        [ObservableProperty]
        private bool _isSearchNextEnabled;

        [ObservableProperty]
        private ObservableCollection<ObservableDeviceInfo> _selectedDevices = new();

        [ObservableProperty]
        public partial string SelectionSummaryText { get; set; } = string.Empty;

        public DeviceSearchViewModel(EpimDeviceQueryService epimDeviceQueryService)
            : base(epimDeviceQueryService)
        {
            // Shown before any search runs. A reset restores it.
            SearchEmptyMessage = InitialSearchEmptyMessage;
        }

        protected override bool ShouldIncludeDevice(ObservableDeviceInfo device)
        {
            return device.DeviceCategory != DeviceCategories.Motor;
        }

        protected override void OnDeviceParsed(ObservableDeviceInfo device)
        {
            // Reapplies earlier picks to freshly parsed results by Name, so a device chosen before
            // stays checked with its quantity. Unpicked devices start at quantity 1.
            var selected = SelectedDevices.FirstOrDefault(x => x.Name == device.Name);
            device.IsChecked = selected != null;
            device.Quantity = selected?.Quantity ?? 1;
        }

        protected override void OnNavigationEnabledChanged(bool value)
        {
            // A change in the base navigation flag also changes whether Next is enabled.
            UpdateSearchNext();
        }

        [RelayCommand]
        private void DeviceSelectClickSearch(ObservableDeviceInfo deviceInfo)
        {
            // The toggle is keyed on Name, not on the object. A result object from a newer search
            // still removes the pick stored from an older one.
            var selected = SelectedDevices.FirstOrDefault(x => x.Name == deviceInfo.Name);

            if (selected != null)
            {
                SelectedDevices.Remove(selected);
                deviceInfo.IsChecked = false;
            }
            else
            {
                deviceInfo.IsChecked = true;
                SelectedDevices.Add(deviceInfo);
            }

            UpdateSearchNext();
        }

        private void UpdateSearchNext()
        {
            // Next needs both the navigation flag and at least one pick.
            IsSearchNextEnabled = IsNavigationEnabled && SelectedDevices.Any();
            // Counts checked items among current results only, for example 2 of 5. Picks missing
            // from the current list are not counted, and the text is blank when there are no
            // results.
            SelectionSummaryText = SearchDevices.Count == 0
                ? string.Empty
                : string.Format(
                    Resources.GuidedSetup_Common_SelectionSummaryFormat,
                    SearchDevices.Count(x => x.IsChecked),
                    SearchDevices.Count);
        }

        [RelayCommand]
        private void RemoveSelectedDevice(ObservableDeviceInfo deviceInfo)
        {
            SelectedDevices.Remove(deviceInfo);
            deviceInfo.IsChecked = false;

            // The stored pick may be a different object from the one shown, so the shown entry
            // with the same Name is unchecked too.
            var visibleDevice = SearchDevices.FirstOrDefault(x => x.Name == deviceInfo.Name);
            if (visibleDevice != null)
            {
                visibleDevice.IsChecked = false;
            }

            UpdateSearchNext();
        }

        [RelayCommand]
        private void IncrementQuantity(ObservableDeviceInfo device)
        {
            ChangeQuantity(device, 1);
        }

        [RelayCommand]
        private void DecrementQuantity(ObservableDeviceInfo device)
        {
            ChangeQuantity(device, -1);
        }

        private void ChangeQuantity(ObservableDeviceInfo device, int delta)
        {
            // At 1 a decrement stays at 1, and at 9 an increment stays at 9.
            var newQuantity = Math.Clamp(device.Quantity + delta, 1, MaxQuantity);
            device.Quantity = newQuantity;

            // The new quantity is copied to the stored pick and to the shown entry with that Name,
            // because these may be separate objects.
            var selected = SelectedDevices.FirstOrDefault(x => x.Name == device.Name);
            if (selected != null)
            {
                selected.Quantity = newQuantity;
            }

            var visibleDevice = SearchDevices.FirstOrDefault(x => x.Name == device.Name);
            if (visibleDevice != null)
            {
                visibleDevice.Quantity = newQuantity;
            }
        }

        [RelayCommand]
        private static void BackDeviceSelectionStage()
        {
            WeakReferenceMessenger.Default.Send(new DeviceSearchBackNavigationMessage());
        }

        [RelayCommand]
        private void NextDeviceSelectionStage()
        {
            WeakReferenceMessenger.Default.Send(new DeviceSearchNextNavigationMessage(ExpandSelectedDevices()));
        }

        private System.Collections.Generic.List<ObservableDeviceInfo> ExpandSelectedDevices()
        {
            var expanded = new System.Collections.Generic.List<ObservableDeviceInfo>();

            foreach (var device in SelectedDevices)
            {
                // A quantity of 1 or less sends the stored object itself. A quantity of 3 sends
                // clones numbered 1, 2 and 3 and leaves out the original.
                if (device.Quantity <= 1)
                {
                    expanded.Add(device);
                    continue;
                }

                for (var instance = 1; instance <= device.Quantity; instance++)
                {
                    expanded.Add(device.CloneAsInstance(instance));
                }
            }

            return expanded;
        }

        public override void Receive(GuidedStartupResetMessage message)
        {
            base.Receive(message);
            // After the base class handles the reset, the empty-result text gets back its initial
            // wording. The selection is replaced with a new collection, then the Next state and
            // the summary are recomputed.
            SearchEmptyMessage = InitialSearchEmptyMessage;
            SelectedDevices = new ObservableCollection<ObservableDeviceInfo>();
            UpdateSearchNext();
        }
    }
}
