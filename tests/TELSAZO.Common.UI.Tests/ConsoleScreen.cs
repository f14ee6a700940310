// The Eto stand-in's screen is the console: tests answer on standard input and read standard output.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELSAZO.Common.UI.Tests;

public sealed class ConsoleScreen : IDisposable
{
    private readonly TextReader _in = Console.In;
    private readonly TextWriter _out = Console.Out;
    private readonly StringWriter _written = new();

    public ConsoleScreen(string input = "")
    {
        Console.SetIn(new StringReader(input));
        // Wrapped as synchronized because background work writes here while WaitFor reads.
        Console.SetOut(TextWriter.Synchronized(_written));
    }

    public string Output => _written.ToString();

    /// <summary>Waits for work done on another thread to write <paramref name="text"/>.</summary>
    public bool WaitFor(string text)
    {
        // Gives up after about 2 seconds (100 × 20 ms), and then returns false.
        for (int i = 0; i < 100 && !Output.Contains(text); i++)
            Thread.Sleep(20);
        return Output.Contains(text);
    }

    public void Dispose()
    {
        Console.SetIn(_in);
        Console.SetOut(_out);
    }
}
