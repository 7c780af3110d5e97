/*
 * Holds scripting buttons persisted as a ScriptingDataItem. Assigning DataObject loads the item
 * and then sanitises it: oversized switch statements are clamped, and button definitions whose
 * element order numbers are inconsistent are reported to the log and, when a notification service
 * can be resolved, as a warning notification. Cloning rebuilds each button definition by
 * duplicating its elements in order-number order, then assigns the new item through the same
 * setter so the load checks run on the clone too. An emergency stop is forwarded to an assignable
 * delegate.
 */
using System.Xml.Serialization;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.notification;
using lanbenia.pnds.model.modules.notification;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.service.notification;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.wpfbase.ioc;
using Serilog;
using IScriptingModuleEntryDataItem = lanbenia.pnds.model.persistance.tree.complex.ScriptingDataItem;

namespace lanbenia.pnds.service.tree.moduleentries;

public class ScriptingModuleEntry : ComplexModuleEntry, IEmergencyStoppable, IPersistable
{
    private IScriptingModuleEntryDataItem _dataObject = new();

    public ScriptingModuleEntry()
    {
        Type = ModuleEntryType.Scripting;

        // Version 2 is set again in CloneComplexUC, so clones carry it as well.
        ClassVersion = 2;
    }

    [XmlIgnore]
    public EmergencyStopActivated OnEmergencyStopActivated { get; set; }

    #region Interfaces

    public void EmergencyStopActivated()
    {
        // With no delegate assigned the call does nothing.
        OnEmergencyStopActivated?.Invoke();
    }

    #endregion

    /// <summary>
    /// Scripting entries start with no data entries; their content lives in the data item's button
    /// definitions.
    /// </summary>
    public override void CreateDefaultDataEntries()
    {
    }


    #region DataItem

    public override bool Dispose(bool disposing)
    {
        if (Disposed)
            return false;

        if (disposing) _dataObject = null;

        return base.Dispose(disposing);
    }

    [XmlIgnore]
    public override DataItem DataObject
    {
        get
        {
            // WriteDataItem here only delegates to the base, so the getter adds nothing specific
            // to scripts.
            WriteDataItem(_dataObject);

            return _dataObject;
        }
        set
        {
            _dataObject = (IScriptingModuleEntryDataItem)value;
            ReadDataItem(_dataObject);

            // Clamping runs before the order check, so the order report describes the elements as
            // they stand after excess cases are discarded.
            ClampOversizedSwitchCases();
            ReportInconsistentOrderNumbers();
        }
    }

    private void ReportInconsistentOrderNumbers()
    {
        // A null data object or a null definition list skips the check entirely.
        if (_dataObject?.ButtonDefinitions == null)
            return;

        foreach (var definition in _dataObject.ButtonDefinitions.Where(b => b != null))
        {
            // Each definition with problems gets its own log entry and notification; definitions
            // without problems are skipped.
            var problems = lanbenia.pnds.model.persistance.tree.data.ScriptOrderValidator.FindOrderNoProblems(definition.GetAllElements());
            if (problems.Count == 0)
                continue;

            // All problems of one definition are joined line by line into a single details text.
            var details = string.Join(Environment.NewLine, problems);
            Log.Warning(
                "Scripting button {ScriptName} has inconsistent element order numbers: {Problems}",
                definition.ScriptName, details);

            // When no notification service is available, the warning appears only in the log.
            GetNotificationService()?.AddMessage(new NotificationMessage
            {
                Title = lanbenia.pnds.service.Properties.Resources.ScriptingModuleEntry_InconsistentOrder_Title,
                Content = string.Format(lanbenia.pnds.service.Properties.Resources.ScriptingModuleEntry_InconsistentOrder_Content,
                    RemoveMarkup(definition.ScriptName)),
                Details = details,
                Action = NotificationMessageAction.Log,
                Type = NotificationMessageType.Warning
            });
        }
    }

    // Replace angle brackets so a script name is not read as markup.
    private static string RemoveMarkup(string text)
    {
        // A null name becomes an empty string, and each angle bracket is swapped for a single
        // angle quotation mark so it cannot be read as markup.
        return (text ?? string.Empty).Replace('<', '‹').Replace('>', '›');
    }

    private static NotificationService GetNotificationService()
    {
        try
        {
            // Both a missing service provider and an InvalidOperationException during resolution
            // yield null, so callers must handle a null service.
            return IocHandler.Instance.ServiceProvider?.GetService<NotificationService>();
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    ///     Sanitise persisted scripts so no stored switch statement has more cases than the limit;
    ///     the excess cases are discarded on load.
    /// </summary>
    private void ClampOversizedSwitchCases()
    {
        if (_dataObject?.ButtonDefinitions == null)
            return;

        // Like the order check, this loop skips null definitions.
        foreach (var definition in _dataObject.ButtonDefinitions.Where(b => b != null))
        {
            // A positive return value triggers a log warning for that button; a zero return logs
            // nothing.
            var truncated = lanbenia.pnds.model.persistance.tree.data.ScriptingElementBase.ClampOversizedSwitchCases(definition.GetAllElements());
            if (truncated > 0)
            {
                Log.Warning(
                    "Scripting button {ScriptName} contained {TruncatedCount} switch(es) whose case count exceeded the {MaxCases}-case limit; excess cases were discarded on load.",
                    definition.ScriptName, truncated, 100);
            }
        }
    }

    public void WriteDataItem(DataItem item)
    {
        base.WriteDataItem(item);
    }

    public void ReadDataItem(DataItem item)
    {
        base.ReadDataItem(item);
    }

    #endregion

    #region Clone

    public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
    {
        // For a null or non-scripting source, the result is a plain new entry with its default
        // data item.
        var scriptingModuleEntry = complexModuleEntry as ScriptingModuleEntry;

        var result = new ScriptingModuleEntry();

        if (scriptingModuleEntry != null)
        {
            var newDataItem = new ScriptingDataItem();
            // Reading the source's DataObject runs the source's WriteDataItem first.
            var dataObject = scriptingModuleEntry.DataObject as ScriptingDataItem;
            if (dataObject != null)
            {
                var newButtonDefinitions = new List<lanbenia.pnds.model.persistance.tree.data.ScriptingButtonDefinition>();
                foreach (var def in dataObject.ButtonDefinitions.Where(b => b != null))
                {
                    var cloneDef = new lanbenia.pnds.model.persistance.tree.data.ScriptingButtonDefinition
                    {
                        ScriptName = def.ScriptName
                    };
                    // Elements are sorted by OrderNo and each one's 1-based position is passed to
                    // Duplicate; for example elements with OrderNo 3, 7, 5 are duplicated in the
                    // order 3, 5, 7 with arguments 1, 2, 3.
                    var cloned = def.GetAllElements()
                        .OrderBy(element => element.OrderNo)
                        .Select((element, index) => element.Duplicate(index + 1))
                        .ToList();
                    cloneDef.SetAllElements(cloned);
                    newButtonDefinitions.Add(cloneDef);
                }
                newDataItem.ButtonDefinitions = newButtonDefinitions;
            }
            // Going through the setter makes the clone pass the same switch clamping and order
            // reporting as a loaded entry.
            result.DataObject = newDataItem;
        }

        result.Type = ModuleEntryType.Scripting;
        result.ClassVersion = 2;

        return result;
    }

    #endregion
}
