/*
 * Pairs a status key with a message; the numeric constructors give the key "1" or "0".
 */
namespace obbeza.Models;
public class Result
{
    public string Key { get; set; }
    public string Value { get; set; }

    public Result() { }

    public Result(string key, string value)
    {
        Key = key;
        Value = value;
    }

    public Result(int key, string value)
    {
        // Only 1 maps to "1"; any other number, such as 2, gives "0".
        Key = key == 1 ? "1" : "0";
        Value = value;
    }

    public Result(bool state, string value)
    {
        Key = state ? "1" : "0";
        Value = value;
    }
}
