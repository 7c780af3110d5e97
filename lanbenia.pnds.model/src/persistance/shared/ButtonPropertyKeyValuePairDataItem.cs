/*
 * Adds no members; only its type and JSON tag set it apart.
 */
using System;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class ButtonPropertyKeyValuePairDataItem : PropertyKeyValuePairDataItem;
