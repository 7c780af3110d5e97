/*
 * Empty subclass, told apart from its siblings only by type and JSON tag.
 */
using System;

namespace lanbenia.pnds.model.persistance.shared;
[Serializable]
public class DateTimePropertyKeyValuePairDataItem : PropertyKeyValuePairDataItem;
