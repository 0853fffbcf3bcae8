using Microsoft.AspNetCore.Mvc.Testing;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// Starts the ECM host as Program.cs wires it and checks the page shell it serves.
/// </summary>
public class HostStartTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> factory;

    public HostStartTests(WebApplicationFactory<Program> factory) => this.factory = factory;

    [Fact]
    public async Task Root_answers_with_the_app_shell()
    {
        using var client = factory.CreateClient();

        var response = await client.GetAsync("/");

        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Contains("_framework/blazor.web.js", html);
    }
}
