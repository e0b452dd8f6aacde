/*
 * Runs a console loop that sends text to a numbered button on a device found by Scan. Main builds
 * Scan through a service provider and hands it to Start, which prompts for a button from 2 to 8,
 * then for its text, and prints the Value of UpdateDevice's result. At either prompt an exit word
 * ends the loop and a scan word rescans and starts over.
 */
using Obbeza;
using obbeza.Models;
using Microsoft.Extensions.DependencyInjection;

internal class Program
{
    /// <summary>
    /// Matched against the lowercased input, so "Q" or "EXIT" also end the loop. End of input
    /// (null) ends it too.
    /// </summary>
    private static readonly string[] exitText = { "exit", "quit", "q", "x" };
    /// <summary>
    /// Matched against the lowercased input like exitText, at both prompts.
    /// </summary>
    private static readonly string[] scanText = { "scan", "search", "connect", "c", "s", "f", "find", };

    /// <summary>
    /// Each banner prints once per run; showConnected is not reset after a rescan.
    /// </summary>
    private static bool showOptions = true;
    private static bool showConnected = true;

    private static async Task Main(string[] args)
    {
        var services = new ServiceCollection();

        services.AddTransient<Scan>();

        var serviceProvider = services.BuildServiceProvider();

        var scanner = ActivatorUtilities.CreateInstance<Scan>(serviceProvider);

        await Start(scanner);
    }

    /// <summary>
    /// Accepts 2 through 8; 1 or 9 is reported as an invalid button.
    /// </summary>
    private static bool IsValidPin(int pin) => pin is >= 2 and <= 8;

    /// <summary>
    /// Scans once before the first prompt so HasPort reflects the attached hardware. The loop then
    /// runs until an exit word is entered or the input ends.
    /// </summary>
    public static async Task Start(Scan scanner)
    {
        await scanner.ScanPort();

        while (true)
        {
            if (scanner.HasPort is false)
            {
                Console.WriteLine("Obbeza device not found. ");
            }
            else if (showConnected is true)
            {
                Console.WriteLine("Connected. ");
                showConnected = false;
            }

            if (showOptions is true)
            {
                Console.WriteLine("Options: scan (s), exit (x)");
                showOptions = false;
            }

            Console.Write("Choose a button (2 - 8): ");
            var input = Console.ReadLine();
            var command = input?.ToLower();

            if (input is null || exitText.Contains(command))
            {
                break;
            }

            if (scanText.Contains(command) is true)
            {
                await scanner.ScanPort();
                continue;
            }

            // TryParse takes the raw input, so "3" works but "three" falls to the invalid-button
            // message.
            if (int.TryParse(input, out var pin) && IsValidPin(pin))
            {
                Console.WriteLine("Enter text:");
                input = Console.ReadLine();
                command = input?.ToLower();

                // Text equal to an exit or scan word acts as that command and is never sent.
                if (input is null || exitText.Contains(command))
                {
                    break;
                }

                if (scanText.Contains(command) is true)
                {
                    await scanner.ScanPort();
                    continue;
                }

                // Only Value is printed; the Key success flag is not shown.
                Console.WriteLine(scanner.UpdateDevice(pin, input).Value);
            }
            else
            {
                Console.WriteLine($"Invalid button {input}. ");
            }
        }
    }
}
