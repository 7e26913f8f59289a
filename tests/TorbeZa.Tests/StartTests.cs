/*
 * Drives the app through a Phone object that scripts taps and typing and returns the screen and
 * alerts as text. The server address is one that nothing answers on, so every check is something
 * the app catches on its own. The tests cover the start page, the saved push token and the login
 * and forgot-password input errors.
 */
using Xunit;

namespace TorbeZa.Tests;

/// <summary>
/// The start and the mistakes the login pages catch without a server.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Any request to this address fails to connect.
    /// </summary>
    const string NoServer = "http://127.0.0.1:9";

    [Fact]
    public void Start_ShowsLoginPage_AndSavesPushToken()
    {
        var phone = new Phone(NoServer);
        Assert.StartsWith("== LoginView ==", phone.Screen);
        Assert.Contains("btnLogin: (Login)", phone.Screen);
        Assert.Contains("lblVersion: v1.36", phone.Screen);
        phone.Dispose();
        // The token file is read after the phone is disposed and must be 32 lowercase hex
        // characters.
        Assert.Matches("^[0-9a-f]{32}$", phone.File("dtok"));
    }

    [Fact]
    public void LogIn_WithEmptyPassword_AsksForBoth()
    {
        using var phone = new Phone(NoServer);
        // Only the phone number is typed, so the empty password brings up the alert.
        var screen = phone.Do("type userEntry 5551234567", "tap btnLogin");
        Assert.Contains("alert: Error | Please enter both a phone number and a password.", screen);
    }

    [Fact]
    public void LogIn_WithoutServer_CannotConnect()
    {
        using var phone = new Phone(NoServer);
        // With both fields filled, the request is sent and fails against the unreachable server.
        var screen = phone.Do("type userEntry 5551234567", "type pwEntry plum1", "tap btnLogin");
        Assert.Contains("alert: Login Failed | Unable to establish a connection to our server.", screen);
    }

    [Fact]
    public void ForgotPassword_WithShortPhone_IsInvalid()
    {
        using var phone = new Phone(NoServer);
        // A six-digit number is rejected, and the page stays on ForgotPasswordView.
        var screen = phone.Do("tap btnForgotPW", "type userEntry 555123", "tap btnSend");
        Assert.Contains("== ForgotPasswordView ==", screen);
        Assert.Contains("alert: Invalid Phone | The phone number entered is invalid.", screen);
    }
}
