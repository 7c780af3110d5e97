/*
 * Torque-mode moving test step: adds target torque, maximum torque and torque slope to the shared
 * check flag and pause, and each setter marks the entry modified. Clone and ToDataItem extend the
 * base versions, and like the other steps it has no single value to read or set.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public class MovingTestTorqueModeDataEntry : MovingTestDataEntryBase
{
  private int targetTorque = 0;
  private int maxTorque = 0;
  private int torqueSlope = 0;

  [XmlElement]
  public int TargetTorque
  {
    get { return targetTorque; }
    set { targetTorque = value; IsModified = true; OnPropertyChanged(nameof(TargetTorque)); }
  }

  [XmlElement]
  public int MaxTorque
  {
    get { return maxTorque; }
    set { maxTorque = value; IsModified = true; OnPropertyChanged(nameof(MaxTorque)); }
  }

  [XmlElement]
  public int TorqueSlope
  {
    get { return torqueSlope; }
    set { torqueSlope = value; IsModified = true; OnPropertyChanged(nameof(TorqueSlope)); }
  }

  /// <summary>
  /// Creates the torque instance before calling base.Clone, because the base has no fallback of its
  /// own; the torque setters then mark the copy modified.
  /// </summary>
  public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = true)
  {
    var target = (MovingTestTorqueModeDataEntry)itemViewModel ?? new MovingTestTorqueModeDataEntry();
    target = (MovingTestTorqueModeDataEntry)base.Clone(target, newID);
    target.TargetTorque = this.TargetTorque;
    target.MaxTorque = this.MaxTorque;
    target.TorqueSlope = this.TorqueSlope;

    return target;
  }

  /// <summary>
  /// The cast matches the MovingTestDataItem that MovingTestDataEntryBase.ToDataItem returns; the
  /// check flag and pause are set again alongside the torque fields.
  /// </summary>
  public override DataEntryBaseItem ToDataItem()
  {
    return new MovingTestTorqueModeDataItem((MovingTestDataItem)base.ToDataItem())
    {
      TargetTorque = this.TargetTorque,
      TorqueSlope = this.TorqueSlope,
      MaxTorque = this.MaxTorque,
      IsChecked = this.IsChecked,
      Pause = this.Pause
    };
  }

  /// <summary>
  /// A step holds several values, not one, so these throw NotSupportedException.
  /// </summary>
  public override int GetValueAsInt()
  {
    throw new NotSupportedException();
  }

  public override void SetValueFromInt(int value)
  {
    throw new NotSupportedException();
  }

  public override void SetValueFromString(string valueStr, ODFormatEnum dataFormat)
  {
    throw new NotSupportedException();
  }
}
