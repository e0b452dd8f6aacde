using Xunit;

namespace Obbeza.Tests;

// Run inside the keypad stand-in (stubs/keypad/plug). One class, so no two tests use the
// keypad or the Console at the same time.
public class ObbezaTests
{
    [Fact]
    public async Task Start_LabelsAButton_RescansAndExits()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // "s" at the text prompt rescans instead of labelling button 5; "x" at the button prompt exits.
        Console.SetIn(new StringReader("3\nMute\n5\ns\n9\nx\n"));

        await Program.Start(new Scan()).WaitAsync(TimeSpan.FromSeconds(10));

        var text = output.ToString();
        Assert.Contains("Connected.", text);
        Assert.Single(text.Split("Button updated.").Skip(1));
        Assert.Contains("Invalid button 9.", text);

        // End of input at the text prompt ends the loop and sends no label.
        output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader("4\n"));

        await Program.Start(new Scan()).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.DoesNotContain("Button updated.", output.ToString());
    }

    [Fact]
    public async Task ScanPort_FindsTheKeypad()
    {
        var scan = new Scan();

        await scan.ScanPort();

        Assert.True(scan.HasPort);
        Assert.Equal("/dev/ttyACM0", scan.Port);
    }

    [Fact]
    public void UpdateDevice_BeforeAScan_AsksForTheDevice()
    {
        var result = new Scan().UpdateDevice(3, "Mute");

        Assert.Equal("0", result.Key);
        Assert.Equal("Connect your device and run the scan command. ", result.Value);
    }

    [Fact]
    public async Task UpdateDevice_ButtonTheKeypadLacks_ReportsInvalidResponse()
    {
        var scan = new Scan();
        await scan.ScanPort();

        var result = scan.UpdateDevice(9, "Mute");

        Assert.Equal("0", result.Key);
        Assert.StartsWith("Invalid response.", result.Value);
    }
}
