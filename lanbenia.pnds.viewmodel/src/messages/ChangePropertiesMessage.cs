/*
 * Message that carries a properties-parameter object and a sidebar flag. The flag defaults to
 * false, and both values can be changed after construction.
 */
using lanbenia.pnds.viewmodel.parameters.single;

namespace lanbenia.pnds.viewmodel.messages;

public class ChangePropertiesMessage
{
    public ChangePropertiesMessage(IPropertiesParameter parameterViewMode, bool showSidebar = false)
    {
        ParameterViewMode = parameterViewMode;
        ShowSidebar = showSidebar;
    }

    public IPropertiesParameter ParameterViewMode { get; set; }
    public bool ShowSidebar { get; set; }
}
