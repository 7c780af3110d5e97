namespace lanbenia.pnds.service.tree.moduleentries;

using System;
using System.Globalization;
using System.Xml.Serialization;
using core;
using dataentries;
using model.enums;
using model.persistance;
using model.persistance.tree.complex;


/// <summary>
/// Konkrete Modul-UC für einen Memo-Text
/// </summary>
[Serializable]
public class MemoTextModuleEntry : ComplexModuleEntry, IPersistable
{
  /// <summary>
  /// The getter refreshes this item on every read.
  /// </summary>
  private MemoTextModuleEntryDataItem _dataObject = new MemoTextModuleEntryDataItem();

  /// <summary>
  /// Konstruktor
  /// </summary>
  public MemoTextModuleEntry()
  {
    Type = ModuleEntryType.MemoText;
  }

  /// <summary>
  /// Dispose
  /// </summary>
  /// <param name="disposing"></param>
  /// <returns></returns>
  public override bool Dispose(bool disposing)
  {
    if (Disposed)
    {
      return false;
    }

    if (disposing)
    {
      // Dropping the item means DataObject must not be used after disposal.
      _dataObject = null;
    }

    return base.Dispose(disposing);
  }

  /// <summary>
  /// DataObject
  /// </summary>
  [XmlIgnore]
  public override DataItem DataObject
  {
    get
    {
      WriteDataItem(_dataObject);
      return _dataObject;
    }

    set
    {
      // The cast throws if an item of another type is assigned.
      _dataObject = (MemoTextModuleEntryDataItem)value;
      ReadDataItem(_dataObject);
    }
  }

  /// <summary>
  /// WriteDataItem
  /// </summary>
  /// <param name="item"></param>
  public void WriteDataItem(DataItem item)
  {
    base.WriteDataItem(item);
  }

  /// <summary>
  /// ReadDataItem
  /// </summary>
  /// <param name="item"></param>
  public void ReadDataItem(DataItem item)
  {
    base.ReadDataItem(item);
  }

  /// <summary>
  /// CreateDefaultDataEntries
  /// </summary>
  public override void CreateDefaultDataEntries()
  {
    // generate name string
    var fourDigitRandom =
      AppConfig.Global4DigitRandom.ToString(
        CultureInfo.InvariantCulture); // generate 4 digit random number for unique task element name
    // The random four digits keep names of several memo entries apart; uniqueness is not checked.
    DataEntry = new DataEntry<string>
    {
      Name = $"MemoText_{fourDigitRandom}"
    };
  }

  /// <summary>
  /// Clone
  /// </summary>
  /// <returns></returns>
  public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
  {
    var dataItem = new MemoTextModuleEntry();
    dataItem.CreateDefaultDataEntries();
    if (complexModuleEntry is MemoTextModuleEntry newComplexModuleEntry)
    {
      // The source text is cloned over the default entry, so the default name only remains when no
      // source is given.
      dataItem.DataEntry = (DataEntry<string>)newComplexModuleEntry.DataEntry.Clone(null, true);
    }
    return dataItem;
  }
}
