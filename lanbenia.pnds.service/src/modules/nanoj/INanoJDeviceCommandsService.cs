using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Threading.Tasks;
using Nlc;

namespace lanbenia.pnds.service.modules.nanoj;

/// <summary>
/// Per-upload progress callback wired by the NanoJ service when wrapping a
/// <see cref="INanoJDeviceCommandsService"/>.
/// </summary>
public delegate void NanoJUploadEventHandler(object sender, DataTransferInfo info, int data);

/// <summary>
/// Device-side lifecycle interface for NanoJ programs running on a
/// <see cref="PnDSystem"/>. Unifies the synchronous <see cref="CommandsService"/>
/// path (CAN, Modbus, EtherCAT) with the asynchronous
/// <see cref="DeviceAsyncCommandsService"/> path, which uses
/// <c>NanoMilPar</c> reads/writes.
/// </summary>
public interface INanoJDeviceCommandsService
{
    //
    // Calls the RunNanoJApplication function
    //
    event EventHandler<NanoJProgramStatus> RaiseNanoJHasError;

    //
    // Calls the RunNanoJApplication function
    //
    event EventHandler<EventArgs> RaiseNanoJStarted;

    //
    // Calls the StopNanoJApplication function
    //
    event EventHandler<EventArgs> RaiseNanoJStopped;

    //
    // Calls the RunNanoJApplication function 
    //
    void RunNanoJProgram(ISystemDevice system);

    //
    // Calls the StopNanoJApplication function 
    //
    void StopNanoJProgram(ISystemDevice system);

    /// <summary>
    /// Fired during an upload with a byte-progress callback.
    /// </summary>
    event NanoJUploadEventHandler NanoJUploadProgress;

    /// <summary>
    /// Uploads the compiled NanoJ binary to the device.
    /// </summary>
    Task UploadNanoJ(byte[] binaryFile, PnDSystem targetSystem);

    /// <summary>
    /// Cancels an in-flight upload.
    /// </summary>
    void CancelUpload();

    /// <summary>
    /// Removes any currently installed NanoJ program and restarts the device
    /// setup.
    /// </summary>
    Task RemoveNanoJAsyncRestart(PnDSystem targetSystem);

    /// <summary>
    /// Starts the NanoJ program on the device. The synchronous variant
    /// surfaces start success/error via <see cref="RaiseNanoJStarted"/> and
    /// <see cref="RaiseNanoJHasError"/>.
    /// </summary>
    Task RunNanoJProgramAsync(PnDSystem targetSystem);

    /// <summary>
    /// Stops the NanoJ program on the device. Mirror of
    /// <see cref="RunNanoJProgramAsync"/>.
    /// </summary>
    Task StopNanoJProgramAsync(PnDSystem targetSystem);
}
