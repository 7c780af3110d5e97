/*
 * Exposes the constructor's list itself, so later edits to it show through.
 */
using System.Collections.Generic;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

public class MotorSelectionMessage(List<ObservableDeviceInfo> controllers) {
    public List<ObservableDeviceInfo> Controllers { get; } = controllers;
}
