/*
 * Requests an int array through the registered HTTP wrapper and expects its result flagged as an
 * error when the answer is not that type.
 */
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Repositories;

namespace SharedUI.Tests;

public class HttpWrapperTests(ApiFactory api) : ProgramTest(api)
{
    [Fact]
    public async Task AnAnswerThatIsNotItsTypeIsAnError()
    {
        var result = await Services.GetRequiredService<IHttpWrapper>().Get<int[]>("api/no-such-endpoint");
        Assert.True(result.Error);
    }
}
