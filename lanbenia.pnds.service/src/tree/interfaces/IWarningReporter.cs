using lanbenia.pnds.model.enums;
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Warnings are kept in two scopes. Local warnings belong to this node only, while HasWarnings
    /// and CollectTreeWarnings also take in every child below it. A warning set on a child
    /// therefore shows up in its ancestors' aggregate checks but never in their HasLocalWarnings.
    /// ClearAllWarnings only clears the local scope.
    /// </summary>
    public interface IWarningReporter
    {
        /// <summary>
        /// Return true if has any Warning in any his childs.
        /// </summary>
        bool HasWarnings { get; }

        /// <summary>
        /// Return true if exist any Warnings in local property only.
        /// </summary>
        bool HasLocalWarnings { get; }

        /// <summary>
        /// Set a local Warning in the child
        /// </summary>
        /// <param name="warningType"></param>
        void SetWarning(PnDWarningType warningType);

        /// <summary>
        /// Set multiple Warnings in the child
        /// </summary>
        /// <param name="warningTypes"></param>
        void SetWarnings(IEnumerable<PnDWarningType> warningTypes);

        /// <summary>
        /// Clear a local Warning in the child
        /// </summary>
        /// <param name="warningType"></param>
        void ClearWarning(PnDWarningType warningType);

        /// <summary>
        /// Clear multiple Warnings in the child
        /// </summary>
        /// <param name="warningTypes"></param>
        void ClearWarnings(IEnumerable<PnDWarningType> warningTypes);

        /// <summary>
        /// Clear all local Warnings in the child
        /// </summary>
        void ClearAllWarnings();

        /// <summary>
        /// Return the warnings in the child
        /// </summary>
        /// <returns></returns>
        IReadOnlyList<PnDWarningType> GetWarnings();
        /// <summary>
        /// Return all the warnings by collapse.
        /// </summary>
        List<PnDWarningType> CollectTreeWarnings();
        /// <summary>
        /// Return true if exist warning of the type in the child
        /// </summary>
        /// <param name="warningType"></param>
        bool HasLocalWarning(PnDWarningType warningType);
    }
}
