using lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The script definition editor's undo history: edits of one element form one step; an undo
// followed by a new edit drops the redo branch.
public class ScriptDefinitionTests
{
    [Fact]
    public void EditsOfOneElementUndoAsOneStepAndANewEditDropsRedo()
    {
        var history = new UndoRedoHistory<string>();
        history.RecordChange("command 1", "v0");
        history.RecordChange("command 1", "v1");
        history.RecordChange("command 2", "v2");

        Assert.Equal("v2", history.Undo("v3"));
        Assert.Equal("v0", history.Undo("v2"));
        Assert.False(history.CanUndo);
        Assert.Equal("v2", history.Redo("v0"));

        history.RecordChange("command 2", "v2");
        Assert.False(history.CanRedo);
    }
}
