/*
 * Stores one moving test step in a single class: check flag, position, velocity, acceleration,
 * deceleration and pause. MovingTestPositioningModeDataEntry has a constructor that copies this
 * entry into the positioning-mode type. Its own value accessors are unsupported.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public class MovingTestDataEntry : DataEntryBase
{
  private bool isChecked = false;
  private int position = 0;
  private int velocity = 0;
  private int acceleration = 0;
  private int deceleration = 0;
  private int pause = 0;
 
  /// <summary>
  /// Sets the flag through the property, so a new step starts checked and raises a change
  /// notification even though the field starts false.
  /// </summary>
  public MovingTestDataEntry()
  {
    IsChecked = true;
  }

  [XmlElement]
  public bool IsChecked
  {
    get { return isChecked; }
    // These setters raise a change notification on every assignment, even when the value is equal,
    // and leave IsModified alone.
    set { isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
  }

  [XmlElement]
  public int Position
  {
    get { return position; }
    set { position = value; OnPropertyChanged(nameof(Position)); }
  }

  [XmlElement]
  public int Velocity
  {
    get { return velocity; }
    set { velocity = value; OnPropertyChanged(nameof(Velocity)); }
  }

  [XmlElement]
  public int Acceleration
  {
    get { return acceleration; }
    set { acceleration = value; OnPropertyChanged(nameof(Acceleration)); }
  }

  [XmlElement]
  public int Deceleration
  {
    get { return deceleration; }
    set { deceleration = value; OnPropertyChanged(nameof(Deceleration)); }
  }

  [XmlElement]
  public int Pause
  {
    get { return pause; }
    set { pause = value; OnPropertyChanged(nameof(Pause)); }
  }

  /// <summary>
  /// itemViewModel must be a MovingTestDataEntry or null. base.Clone copies the common state, and
  /// the step fields follow.
  /// </summary>
  public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = true)
  {
    var target = (MovingTestDataEntry)itemViewModel ?? new MovingTestDataEntry();
    target = (MovingTestDataEntry)base.Clone(target, newID);
    target.IsChecked = this.IsChecked;
    target.Position = this.Position;
    target.Velocity = this.Velocity;
    target.Acceleration = this.Acceleration;
    target.Deceleration = this.Deceleration;
    target.Pause = this.Pause;

    return target;
  }

  /// <summary>
  /// A step has several values, so the single-value accessors throw NotSupportedException.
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
