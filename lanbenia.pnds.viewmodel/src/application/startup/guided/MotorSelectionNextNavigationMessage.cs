/*
 * Bundles two collections as passed in: a map from Guid keys to device info, and a list of Guids.
 */
using System.Collections.Generic;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

public class MotorSelectionNextNavigationMessage {
    public Dictionary<System.Guid, ObservableDeviceInfo> ControllerMotorPairs { get; }
    public List<System.Guid> ThirdPartyMotorControllerInstanceIds { get; }

    /// <summary>
    /// Neither argument is checked or copied, so a null stays null and later edits show through
    /// both properties.
    /// </summary>
    public MotorSelectionNextNavigationMessage(Dictionary<System.Guid, ObservableDeviceInfo> controllerMotorPairs, List<System.Guid> thirdPartyMotorControllerInstanceIds) {
        ControllerMotorPairs = controllerMotorPairs;
        ThirdPartyMotorControllerInstanceIds = thirdPartyMotorControllerInstanceIds;
    }
}
