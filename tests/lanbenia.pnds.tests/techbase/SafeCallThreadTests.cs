using lanbenia.techbase.threading;

namespace lanbenia.pnds.tests.techbase;

public class SafeCallThreadTests
{
    [Fact]
    public void EntryRunsOnItsThreadAndAnExceptionFromItDoesNotEndTheProcess()
    {
        object received = null;
        Thread withParameter = SafeCallThread.Create(parameter => received = parameter);
        withParameter.Run("move");
        withParameter.Join();
        Assert.Equal("move", received);

        // Unhandled on a thread this would end the test process; the handler logs it instead.
        bool entered = false;
        Thread throwing = SafeCallThread.Create(() =>
        {
            entered = true;
            throw new InvalidOperationException("motor fault");
        });
        throwing.Run();
        throwing.Join();
        Assert.True(entered);
    }
}
