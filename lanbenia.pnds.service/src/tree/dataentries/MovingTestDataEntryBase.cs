/*
 * Shared base for moving test steps. It holds the check flag and pause, whose setters mark the
 * entry modified, plus a run-time step number that is left out of both binary and XML
 * serialization.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public abstract class MovingTestDataEntryBase : DataEntryBase
{
  private bool isChecked = false;
  private int pause = 0;
  /// <summary>
  /// Also left out of Clone and ToDataItem, so copies and data items start without it.
  /// </summary>
  [NonSerialized]
  private uint stepNumber = 0;

  public MovingTestDataEntryBase()
  {
    IsChecked = true;
  }

  [XmlElement]
  public bool IsChecked
  {
    get { return isChecked; }
    set { isChecked = value; IsModified = true; OnPropertyChanged(nameof(IsChecked)); }
  }

  [XmlIgnore]
  public uint StepNumber
  {
    get { return stepNumber; }
    set { SetProperty(ref stepNumber, value, SetPropertyFlag.OnPropertyChanged, nameof(StepNumber)); }
  }

  [XmlElement]
  public int Pause
  {
    get { return pause; }
    set { pause = value; IsModified = true; OnPropertyChanged(nameof(Pause)); }
  }

  /// <summary>
  /// Has no fallback instance of its own: itemViewModel goes to base.Clone unchanged, and the
  /// subclasses create the target and pass it in.
  /// </summary>
  public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = true)
  {
    var target = (MovingTestDataEntryBase)base.Clone(itemViewModel, newID);
    target.IsChecked = this.IsChecked;
    target.Pause = this.Pause;

    return target;
  }

  /// <summary>
  /// The subclass ToDataItem overrides cast this result to MovingTestDataItem.
  /// </summary>
  public override DataEntryBaseItem ToDataItem()
  {
    return new MovingTestDataItem(base.ToDataItem())
    {
      IsChecked = this.IsChecked,
      Pause = this.Pause
    };
  }

}
