/*
 * Finds serial ports whose device answers a "-" with "!", then sends button text to the found
 * port. ScanPort probes up to three ports at once at 9600 baud, recording matches in a shared
 * queue and in the port field. UpdateDevice opens the port field's name, writes a "*"-prefixed
 * command and turns the reply into a Result with key "1" or "0". Call ScanPort first: until a
 * match is found, port stays "0" and UpdateDevice refuses to send.
 */
using System.Collections.Concurrent;
using System.IO.Ports;
using obbeza.Models;

namespace Obbeza;

internal class Scan
{
    private const int baudRate = 9600;

	/// <summary>
	/// "0" means no device; parallel probes write it, so with several matches it holds whichever
	/// was assigned last.
	/// </summary>
	private string port = "0";
    private ConcurrentQueue<string> availablePorts = [];

    /// <summary>
    /// Returns the first queued match, which need not equal the port field.
    /// </summary>
    public string Port => availablePorts.FirstOrDefault() ?? "0";
    public bool HasPort => port != "0";

    public async Task ScanPort()
    {
        // Resetting both lets a rescan with no device attached clear HasPort.
        availablePorts.Clear();
        port = "0";

        var portNames = SerialPort.GetPortNames();

        var options = new ParallelOptions
        {
            MaxDegreeOfParallelism = 3
        };

        await Parallel.ForEachAsync(portNames, options, async (portName, token) => {
            // Failures in opening, writing or reading are swallowed, so that port is simply
            // skipped.
            try
            {
                using var serialPort = new SerialPort(portName, baudRate);
                serialPort.RtsEnable = true;
                serialPort.DtrEnable = true;
                serialPort.Open();

                serialPort.Write("-");

                try
                {
                    // The device must answer within 150 ms; a timeout throws and drops the port.
                    serialPort.ReadTimeout = 150;

                    var response = serialPort.ReadByte();

                    if (response == -1 || (char)response != '!')
                    {
                        throw new InvalidDataException("Unexpected response received: " + (char)response);
                    }

                    port = portName;
                    availablePorts.Enqueue(portName);
                }
                catch (Exception) { }
                finally
                {
                    serialPort.Close();
                }
            }
            catch (Exception) { }
        }) ;
    }

    public Result UpdateDevice(int pin, string text)
    {
        Result result;
        string response = "";

        if (port == "0")
        {
            result = new Result(0, "Connect your device and run the scan command. ");
        }
        else
        {
            try
            {
                using var serialPort = new SerialPort(port, baudRate);
                serialPort.RtsEnable = true;
                serialPort.DtrEnable = true;
                serialPort.ReadTimeout = 6000;

                try
                {
                    serialPort.Open();
                    // Clearing stale bytes first makes the next byte read the reply to this
                    // command.
                    serialPort.DiscardOutBuffer();
                    serialPort.ReadExisting();

                    // For pin 3 and text "Hi" this writes "*3Hi".
                    serialPort.Write($"*{pin}{text}");

                    Thread.Sleep(300);
                    // Most messages with simple you will get a confirmation ACK message of 
                    // “!” meaning the the message was received in good order by the keypad. 
                    var reply = serialPort.ReadByte();

                    if (reply == -1 || (char)reply != '!')
                    {
                        // A reply other than "!" is followed by a line read as the device's
                        // explanation, waiting up to 6000 ms.
                        response = serialPort.ReadLine();
                        result = new Result(0, "Invalid response. " + response);
                    }
                    else
                    {
                        result = new Result(1, "Button updated. ");
                    }
                }
                catch (Exception ex)
                {
                    // Open, write and read failures, including no reply within 6000 ms, land here
                    // with the exception message.
                    result = new Result(0, $"Error: {ex.Message}");
                }
                finally
                {
                    serialPort.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                result = new Result(0, $"Device on {port} not found. ");
            }
            catch (IOException)
            {
                result = new Result(0, $"Device on {port} unavailable. ");
            }
            catch (TimeoutException)
            {
                result = new Result(0, $"Device on {port} not responding. ");
            }
            catch (InvalidDataException)
            {
                result = new Result(0, $"Response {response} was not recognized. ");
            }
        }

        return result;
    }
}
