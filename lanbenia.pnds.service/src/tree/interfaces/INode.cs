/*
 * Base tree node: a unique item that reports errors and warnings, raises property changes, and has
 * an owner id set through SetOwnerID.
 */
using lanbenia.techbase.interfaces;
using System;
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface INode<T> : IUniqueData, IErrorWarningReporter, IErrorReporter, IWarningReporter, INotifyPropertyChanged
    {
        Guid OwnerID { get; }

        void SetOwnerID(Guid ownerID);
    }
}
