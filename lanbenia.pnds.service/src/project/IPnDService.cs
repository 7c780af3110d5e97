using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree;
using System;
using System.ComponentModel;

namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// The service to be used to access the MVVM project
    /// </summary>
    public interface IPnDService : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Entry point for the application: it exposes the project and communication services and
        /// the state of the hardware connection.
        /// </summary>
        public IProjectService ProjectService { get; }

        public ICommService CommService { get; }

        public string AdapterName { get; }

        public string PnDSPath { get; }

        public string InterfaceName { get; }

        /// <summary>
        /// CanConnect says whether a connection may be opened now; IsConnected says whether one is
        /// open.
        /// </summary>
        public bool IsConnected { get; }

        public bool CanConnect { get; }
        #endregion

        #region Connection methods

        public void OpenConnection();

        public void CloseConnection();

        public void LoadProject(string fileName);

        /// <summary>
        /// Used to fastly load the last project after explicitly finishing a project.
        /// </summary>
        public void LoadLastProject();

        /// <summary>
        /// Raised when the hardware connection opens or closes, so bindings can re-read IsConnected
        /// and CanConnect.
        /// </summary>
        public event EventHandler HardwareConnectionStateChanged;
        #endregion
    }
}
