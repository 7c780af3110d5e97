/*
 * Predicate delegate types that test an OdElement or an OdGroup and return a bool.
 */
using lanbenia.pnds.service.od;

namespace lanbenia.pnds.viewmodel.modules.objectdictionary;

public delegate bool OdElementFilterDelegate(OdElement element);
public delegate bool OdGroupFilterDelegate(OdGroup group);
