using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace lanbenia.pnds.service.project;

/// <summary>
/// Notifies that the document changed and specifies the new path.
/// </summary>
/// <param name="filePath">Path to the new or changed document.</param>
public delegate void DocumentChangedHandler(string filePath);

/// <summary>
/// Notifies that the connection to the Online-Document-loading started and provides an error message.
/// </summary>
/// <param name="errorMessage">Error message that belongs to the connection attempt.</param>
public delegate void DocumentLoadStartHandler(string errorMessage);

/// <summary>
/// Notifies that the connection to the Online-Document-loading is done..
/// </summary>
/// <param name="success">Indicates whether the connection was a Success or not.</param>
public delegate void DocumentLoadStopHandler(bool success);

/// <summary>
/// Notifies that the browsing history should be cleared.
/// </summary>
public delegate void ClearHistoryHandler();

/// <summary>
/// Finds, loads and shows local or online documents, and reports loading and visibility through
/// events and properties.
/// </summary>
public interface IDocumentViewerService : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Event to notify the new document. If connection to a document is not possible, this event is null.
    /// </summary>
    event DocumentChangedHandler DocumentChangingTarget;

    /// <summary>
    /// Event is raised when the the document loading was (tried to be) started.
    /// </summary>
    event DocumentLoadStartHandler DocumentLoadingStart;

    /// <summary>
    /// Event is raised when the the document loading has been finished.
    /// </summary>
    event DocumentLoadStopHandler DocumentLoadingStop;

    /// <summary>
    /// Event is raised when the MS-Office or local Word document user control is displayed.
    /// </summary>
    event ClearHistoryHandler SharePointLogOut;

    /// <summary>
    /// Returns if the User Control is displayed.
    /// </summary>
    bool IsVisibleUC { get; }

    /// <summary>
    /// Returns if we have read permissions on the local base path
    /// </summary>
    bool HasLocalReadPermissions { get; }

    /// <summary>
    /// Returns if we have write permissions on the local base path
    /// </summary>
    bool HasLocalWritePermissions { get; }
    
    /// <summary>
    /// Export Folder setting from the service.config.json
    /// </summary>
    string LocalDocumentBasePath { get; }
    
    /// <summary>
    /// Returns the path to the Base Folder.
    /// </summary>
    string OnlineDocumentBasePath { get; }

    /// <summary>
    /// This field contains the name of a Local Document.
    /// </summary>
    string LocalDocumentName { get; }
    
    /// <summary>
    /// This field contains the Path to a Local Document.
    /// </summary>
    string LocalPathToDocument { get; }

    /// <summary>
    /// The Local Path to the docview temporary folder.
    /// </summary>
    string LocalTemporaryDirectoryPath { get; }

    /// <summary>
    /// This field contains the path to the temporary Local Document path.
    /// </summary>
    string LocalTemporaryPathToDocument { get; }
    
    /// <summary>
    /// Validator for local directory. Checks if the directory actually exists.
    /// </summary>
    bool IsValidLocalBasePath { get; }
    
    /// <summary>
    /// Validator for remote connections.
    /// </summary>
    bool IsValidOnlineBasePath { get; }

    /// <summary>
    /// Validator for the full path to a local file.
    /// </summary>
    bool IsValidLocalTargetPath { get; }

    /// <summary>
    /// Validator for the full path to a online file.
    /// </summary>
    bool IsValidOnlineTargetPath { get; }

    /// <summary>
    /// Returns if the Path to the document was set.
    /// </summary>
    bool TriedToSetURL { get; }

    /// <summary>
    /// List all local documents found in the DocumentDestination.
    /// Can be used to present documents for selection.
    /// </summary>
    /// <returns>Enumerable list of all local documents found in the DocumentDestination.</returns>
    IEnumerable<string> ListPathToLocalDocuments();

    /// <summary>
    /// Attempts to set the name of a Local Document.
    /// </summary>
    /// <param name="fileName">Name of a Document.</param>
    /// <returns>Returns a bool value, true if the document name was set / Path to the document is correct/valid.</returns>
    bool SetLocalDocumentName(string fileName);

    /// <summary>
    /// Attempts to load the document from (remote) connection, or copy it from remote to local storage if required.
    /// Will first try to load the document from the local path.
    /// If, that is not successful, and a local file name was provided, will try to write a new document
    /// to the (temporary (if online path given)) local path and try to load it.
    /// </summary>
    void LoadLocalDocument();
    /// <summary>
    /// Called when loading has ended; raises DocumentLoadingStop with the result.
    /// </summary>
    void NotifyDocumentLoaded(bool success);
    /// <summary>
    /// Updates IsVisibleUC from the view.
    /// </summary>
    void NotifyVisibilityOfUC(bool isVisible);
    /// <summary>
    /// Asks the view to clear its browsing history.
    /// </summary>
    void ClearBrowsingHistory();

    /// <summary>
    /// Two checks: one for Microsoft Office and one for any office suite.
    /// </summary>
    bool IsMicrosoftOfficeInstalled();
    bool IsOfficeInstalled();
    /// <summary>
    /// Opens the current local document in an office editor; returns false if it cannot be opened.
    /// </summary>
    bool EditLocalOfficeFile();

    /// <summary>
    /// Decides from the file name alone whether it is a local Word document.
    /// </summary>
    bool IsLocalWordDocument(string fileName);
}
