/*
 * Velocity-mode moving test step: velocity, acceleration and deceleration on top of the shared
 * check flag and pause. The positioning-mode step derives from it. Each setter marks the entry
 * modified.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public class MovingTestVelocityModeDataEntry : MovingTestDataEntryBase
{
  private int velocity = 0;
  private int acceleration = 0;
  private int deceleration = 0;

  [XmlElement]
  public int Velocity
  {
    get { return velocity; }
    set { velocity = value; IsModified = true; OnPropertyChanged(nameof(Velocity)); }
  }

  [XmlElement]
  public int Acceleration
  {
    get { return acceleration; }
    set { acceleration = value; IsModified = true; OnPropertyChanged(nameof(Acceleration)); }
  }

  [XmlElement]
  public int Deceleration
  {
    get { return deceleration; }
    set { deceleration = value; IsModified = true; OnPropertyChanged(nameof(Deceleration)); }
  }

  /// <summary>
  /// Uses the target a subclass supplies, so MovingTestPositioningModeDataEntry.Clone gets its own
  /// type back; a target of an unrelated type makes the cast throw.
  /// </summary>
  public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = true)
  {
    var target = (MovingTestVelocityModeDataEntry)itemViewModel ?? new MovingTestVelocityModeDataEntry();
    target = (MovingTestVelocityModeDataEntry)base.Clone(target, newID);
    target.Velocity = this.Velocity;
    target.Acceleration = this.Acceleration;
    target.Deceleration = this.Deceleration;

    return target;
  }

  /// <summary>
  /// Uses as rather than a cast, so a base result that is not a MovingTestDataItem reaches the
  /// constructor as null. MovingTestPositioningModeDataEntry casts this result to
  /// MovingTestVelocityModeDataItem.
  /// </summary>
  public override DataEntryBaseItem ToDataItem()
  {
    return new MovingTestVelocityModeDataItem(base.ToDataItem() as MovingTestDataItem)
    {
      Acceleration = this.Acceleration,
      Deceleration = this.Deceleration,
      Velocity = this.Velocity,
      IsChecked = this.IsChecked,
      Pause = this.Pause
    };
  }

  /// <summary>
  /// Throws NotSupportedException, and the positioning-mode subclass inherits these three overrides
  /// unchanged.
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
