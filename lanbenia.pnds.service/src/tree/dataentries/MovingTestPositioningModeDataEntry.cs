/*
 * Positioning-mode moving test step: the velocity-mode fields plus a target position. It can be
 * built from a MovingTestDataEntry by copying that entry's identity, access state and step values.
 * It converts to a MovingTestPositioningModeDataItem.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public class MovingTestPositioningModeDataEntry : MovingTestVelocityModeDataEntry
{
  private int position = 0;

  public MovingTestPositioningModeDataEntry()
  {
  }

  /// <summary>
  /// Copies through the property setters, so the check flag, pause and motion values mark the new
  /// entry modified.
  /// </summary>
  public MovingTestPositioningModeDataEntry(MovingTestDataEntry source)
  {
    this.SetID(source.ID);
    this.OwnerID = source.OwnerID;
    this.Owner = source.Owner;
    this.Name = source.Name;
    this.IsVisible = source.IsVisible;
    this.IsEditable = source.IsEditable;
    this.Accessibility = source.Accessibility;
    this.Editability = source.Editability;
    this.ObjectVersion = source.ObjectVersion;
    this.Unit = source.Unit;
    this.Access = source.Access;
    this.ValueType = source.ValueType;
    this.DataEntryType = source.DataEntryType;
    this.IsChecked = source.IsChecked;
    this.Position = source.Position;
    this.Velocity = source.Velocity;
    this.Acceleration = source.Acceleration;
    this.Deceleration = source.Deceleration;
    this.Pause = source.Pause;
  }

  [XmlElement]
  public int Position
  {
    get { return position; }
    set { position = value; IsModified = true; OnPropertyChanged(nameof(Position)); }
  }

  /// <summary>
  /// Passes its own new instance into the velocity-mode Clone, so the positioning type survives the
  /// casts along the chain.
  /// </summary>
  public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = true)
  {
    var target = (MovingTestPositioningModeDataEntry)itemViewModel ?? new MovingTestPositioningModeDataEntry();
    target = (MovingTestPositioningModeDataEntry)base.Clone(target, newID);
    target.Position = this.Position;

    return target;
  }

  /// <summary>
  /// The hard cast relies on the velocity-mode ToDataItem returning a
  /// MovingTestVelocityModeDataItem; every step field is then set on the new item explicitly.
  /// </summary>
  public override DataEntryBaseItem ToDataItem()
  {
    return new MovingTestPositioningModeDataItem((MovingTestVelocityModeDataItem)base.ToDataItem())
    {
      Acceleration = this.Acceleration,
      Deceleration = this.Deceleration,
      Velocity = this.Velocity,
      IsChecked = this.IsChecked,
      Pause = this.Pause,
      Position = this.Position
    };
  }
}
