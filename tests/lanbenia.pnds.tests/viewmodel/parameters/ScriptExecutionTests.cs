/*
 * Runs ScriptExecution against the device that BusAdapterTests.WithConnectedDevice connects over
 * USB. BusAdapterOdExecutor turns the executor's read and write calls into bus adapter calls. The
 * tests cover waits and their timeout flag, variables from reads and formulas, and bit writes.
 * They also cover how a refused write, a stop, or a switch on an unset variable ends the run
 * before later writes reach the device. Execute gets a null system because this executor never
 * reads it.
 */
using System.Globalization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.tests.nanolib;
using lanbenia.pnds.viewmodel.parameters.complex.scripting;
using lanbenia.services.nanolib.service.iface;
using DeviceHandle = Nlc.DeviceHandle;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The scripting job: ScriptingViewModel.OnStart runs the button's elements through
// ScriptExecution.Execute(CurrentSystem, ...), whose OdCommandExecutor reaches the device through
// PnDSystem.SystemDevice (CommService, and PnDSystem's tree, load WPF). Here the executor's device
// end goes through the bus adapter to the stand-in device, with the value texts converted as
// OdCommandExecutor converts them.
[Collection("nanolib")]
public class ScriptExecutionTests
{
    /// <summary>
    /// Object indexes of the CiA 402 controlword and statusword.
    /// </summary>
    private const ushort Controlword = 0x6040, Statusword = 0x6041;

    /// <summary>
    /// Every object is treated as U16: reads and writes convert with that type, and writes go out
    /// 16 bits wide.
    /// </summary>
    private sealed class BusAdapterOdExecutor(IBusAdapter adapter, DeviceHandle handle) : IOdCommandExecutor
    {
        /// <summary>
        /// Index and subindex arrive as hex texts, so "6040" and "00" parse to 0x6040 and 0.
        /// </summary>
        public Task<string> ReadOd(PnDSystem system, string index, string subindex, ScriptingFormat format) =>
            Task.FromResult(OdCommandExecutorHelper.GetReadOdValueAsString(
                adapter.ReadObject(handle, Convert.ToUInt16(index, 16), Convert.ToByte(subindex, 16)), format, ObjectEntryDataType.U16));

        public Task<ObjectEntryDataType> GetDataType(PnDSystem system, string index, string subindex) => Task.FromResult(ObjectEntryDataType.U16);

        public Task<string> WriteOd(PnDSystem system, string index, string subindex, string value, ScriptingFormat format)
        {
            string text = OdCommandExecutorHelper.GetOdValueToWriteAsString(value, format, ObjectEntryDataType.U16);
            // The converted text is parsed with the invariant culture before it is written.
            adapter.WriteObject(handle, Convert.ToUInt16(index, 16), Convert.ToByte(subindex, 16), long.Parse(text, CultureInfo.InvariantCulture), 16);
            return Task.FromResult<string>(null);
        }
    }

    /// <summary>
    /// Every command uses decimal format, so the value texts here are decimal numbers.
    /// </summary>
    private static ScriptingCommand Command(int orderNo, ScriptingCommandType type, params string[] arguments) =>
        new() { OrderNo = orderNo, CommandType = type, Format = ScriptingFormat.Dec, Arguments = [.. arguments] };

    // The elements as ScriptingViewModel.OnStart takes them from the button's definition.
    private static List<ScriptingElementBase> Elements(params ScriptingCommand[] commands) =>
        new ScriptingButtonDefinitionViewModel(new ScriptingButtonDefinition { ScriptName = "test", ScriptCode = [.. commands] })
            .GetAllElements().ToList();

    [Fact]
    public void AScriptEnablesTheDriveWaitsForItAndComputesItsNextControlWord()
    {
        BusAdapterTests.WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            var execution = new ScriptExecution(new BusAdapterOdExecutor(adapter, handle));
            // Listed out of order: the order numbers decide.
            List<ScriptingElementBase> elements = Elements(
                Command(2, ScriptingCommandType.WriteOd, "6040:00", "7"),
                Command(1, ScriptingCommandType.WriteOd, "6040:00", "6"),
                Command(3, ScriptingCommandType.WriteOd, "6040:00", "15"),
                Command(4, ScriptingCommandType.WaitFor, "6041:00", "==", "", "3000", BitTargetFormat.Format("2", true)),
                Command(5, ScriptingCommandType.ReadOd, "status", "6041:00"),
                Command(6, ScriptingCommandType.ReadOd, "control", "6040:00"),
                Command(7, ScriptingCommandType.CalculateFormula, "next", "control - 8"),
                Command(8, ScriptingCommandType.WriteOd, "6040:00", "next"),
                // No value: bit 1 of the current value is cleared (7 -> 5, disable voltage).
                Command(9, ScriptingCommandType.WriteOd, "6040:00", "", BitTargetFormat.Format("1", false)));

            // The lambda is not async, so the run is waited on with GetAwaiter().GetResult(). Run
            // order: controlword 6, 7, 15, then the wait for statusword bit 2. Next, status and
            // control are read, next is 15 - 8 = 7 and is written, and the last write clears bit
            // 1.
            Dictionary<string, double> variables = execution.Execute(null, elements).GetAwaiter().GetResult();

            Assert.Equal(ScriptExecutionOutcome.Completed, execution.LastOutcome);
            Assert.Equal(0x27, (int)variables["status"] & 0x6F); // operation enabled
            Assert.Equal(7, variables["next"]);
            // The device holds the result of the bit write, not the 7 written just before it.
            Assert.Equal(5, adapter.ReadObject(handle, Controlword, 0));
            Assert.Equal(0x40, adapter.ReadObject(handle, Statusword, 0) & 0x4F); // switch on disabled
        });
    }

    [Fact]
    public void ARefusedWriteFailsTheRunAndNothingAfterItReachesTheDevice()
    {
        BusAdapterTests.WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            var execution = new ScriptExecution(new BusAdapterOdExecutor(adapter, handle));
            var executed = new List<(ScriptingElementBase Element, bool State)>();
            execution.ElementExecuted += (element, state) => executed.Add((element, state));
            // The controlword is preset to 6, so the final check shows that the write of 7 never
            // reached the device.
            adapter.WriteObject(handle, Controlword, 0, 6, 16);

            // The device refuses the write to the statusword, so the first element fails.
            execution.Execute(null, Elements(
                Command(1, ScriptingCommandType.WriteOd, "6041:00", "1"),
                Command(2, ScriptingCommandType.WriteOd, "6040:00", "7"))).GetAwaiter().GetResult();

            Assert.Equal(ScriptExecutionOutcome.Failed, execution.LastOutcome);
            Assert.Contains("6041:00", execution.LastFailureMessage);
            // ElementExecuted fired once, for the failed write, with state false; the second
            // command never ran.
            Assert.False(Assert.Single(executed).State);
            Assert.Equal(6, adapter.ReadObject(handle, Controlword, 0));
        });
    }

    [Fact]
    public void AWaitThatTimesOutSetsItsFlagAndAStopEndsTheRunBeforeTheNextWrite()
    {
        BusAdapterTests.WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            var execution = new ScriptExecution(new BusAdapterOdExecutor(adapter, handle));
            // The stop button (ScriptingViewModel.OnStop) pressed while the script sleeps.
            execution.ElementExecuting += element =>
            {
                // Interrupt is called as the sleep is about to run, and the write of 15 after it
                // never runs.
                if (element is ScriptingCommand { CommandType: ScriptingCommandType.Sleep })
                    execution.Interrupt();
            };

            Dictionary<string, double> variables = execution.Execute(null, Elements(
                Command(1, ScriptingCommandType.WriteOd, "6040:00", "6"),
                // Operation enabled (bit 2) never comes: after a second the flag is set and the script goes on.
                Command(2, ScriptingCommandType.WaitFor, "6041:00", "==", "", "1", BitTargetFormat.Format("2", true), "timedOut"),
                Command(3, ScriptingCommandType.CalculateFormula, "next", "timedOut * 7"),
                Command(4, ScriptingCommandType.WriteOd, "6040:00", "next"),
                Command(5, ScriptingCommandType.Sleep, "10000"),
                Command(6, ScriptingCommandType.WriteOd, "6040:00", "15"))).GetAwaiter().GetResult();

            // An interrupt is its own outcome, not a failure, and it leaves no failure message.
            Assert.Equal(ScriptExecutionOutcome.Interrupted, execution.LastOutcome);
            Assert.Null(execution.LastFailureMessage);
            // The timeout flag is 1, so next is 1 * 7 = 7, the controlword value checked below.
            Assert.Equal(1, variables["timedOut"]);
            Assert.Equal(7, adapter.ReadObject(handle, Controlword, 0));
        });
    }

    [Fact]
    public void ASwitchOnAnUndefinedVariableInAGroupFailsTheRunBeforeTheNextWrite()
    {
        BusAdapterTests.WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            var execution = new ScriptExecution(new BusAdapterOdExecutor(adapter, handle));
            // Preset to 6, so the last check shows that the write of 7 never happened.
            adapter.WriteObject(handle, Controlword, 0, 6, 16);
            // The group has order 1 and so runs before the write with order 2; its switch reads
            // "unset", which nothing assigns.
            var definition = new ScriptingButtonDefinition
            {
                ScriptName = "test",
                ScriptCode = [Command(2, ScriptingCommandType.WriteOd, "6040:00", "7")],
                ScriptGroups = [new ScriptingGroup { OrderNo = 1, Elements = [new ScriptingSwitch { OrderNo = 1, Variable = "unset" }] }]
            };

            // GetAllElements gets a definition holding both a group and a top-level command, taken
            // the same way as in Elements above.
            execution.Execute(null, new ScriptingButtonDefinitionViewModel(definition).GetAllElements().ToList()).GetAwaiter().GetResult();

            Assert.Equal(ScriptExecutionOutcome.Failed, execution.LastOutcome);
            Assert.Equal(6, adapter.ReadObject(handle, Controlword, 0));
        });
    }
}
